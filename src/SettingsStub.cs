/*
 * Server-side receiver for settings calls. Receive reads the module byte and function id, decodes
 * the arguments, calls the wrapped ISettings instance and encodes any result into a newly
 * allocated answer. The remove-ref case subtracts the count a proxy sends on release, going
 * through the connection handler. The request layout and function ids must stay in step with
 * SettingsProxy.
 */
using Ixvera.Proglibs.Dus; //DUS
using System; //BCL
using System.Collections.Generic; //BCL
using System.Linq; //BCL

namespace Ixvera.IFace.Fileexporteri
{
	internal class SettingsStub : Ixvera.Proglibs.Ipc2.IStub
	{
		private readonly byte mModuleId;
		private readonly Ixvera.Proglibs.Ipc2.ConnectionHandler mConnection;
		private readonly IInterfaceBrokers mBrokers;

		internal ISettings Instance { get; }
		public int Id { get; }
		public object Key { get; }

		/// <summary>
		/// The count starts at one for the reference created with the stub, and proxies return
		/// their counts through the remove-ref case.
		/// </summary>
		private int mReferenceCount = 1;

		internal SettingsStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers, ISettings instance)
		{
			mModuleId = ch.GetModuleId("fileexporteri");
			this.Key = key;
			this.Id = id;
			mConnection = ch;
			mBrokers = brokers;
			this.Instance = instance;
		}

		public bool LogCall(int methodId)
		{
			// Logging is requested for every method id.
			return true;
		}

		public Ixvera.Proglibs.Ipc2.ByteStream Receive(Ixvera.Proglibs.Ipc2.ByteStream data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch)
		{
			Ixvera.Proglibs.Ipc2.ByteStream retStream = null;
			// Reading starts at the module byte; the stub id at the front of the proxy's request
			// is not read here.
			var module = Ixvera.Proglibs.Ipc2.ByteMarshaller.Decode(data.Reader, ch);
			int methodId = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
			switch ((FunctionID)methodId)
			{
				//Dynamic proxy releases reference
				case FunctionID.SETTINGS__REMOVE_REF:
					var amount = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
					// The amount is the proxy's whole local count, for example 3 after two
					// increases on its side.
					DecreaseReferenceCountLocked(amount);
					// The call is answered with an empty stream, as are calls without a result.
					retStream = ch.Allocate(0);
					ch.Free(data);
					break;
				//Receive method Settings.GetSetting
				case FunctionID.SETTINGS_GET_SETTING:
					//Decode arguments
					List<string> keys = SettingKeysMarshaller.Decode(data.Reader, ch, mBrokers);
					// The request is freed only after all arguments are decoded and before the
					// instance runs, so nothing may read from data after this.
					ch.Free(data);
					//Method invocation
					List<SettingItem> returnValue = Instance.GetSetting(keys);

					//Encode return value and copy out params to data buffer
					int size = 0;
					size += SettingItemsMarshaller.SizeOf(returnValue);
					retStream = ch.Allocate(size);
					SettingItemsMarshaller.Encode(retStream.Writer, returnValue, ch, mBrokers);
					break;
				//Receive method Settings.SetSetting
				case FunctionID.SETTINGS_SET_SETTING:
					//Decode arguments
					List<SettingItem> items = SettingItemsMarshaller.Decode(data.Reader, ch, mBrokers);
					ch.Free(data);
					//Method invocation
					Instance.SetSetting(items);

					//Encode return value and copy out params to data buffer
					int size1 = 0;
					// SetSetting has no result, so the answer is zero bytes long.
					retStream = ch.Allocate(size1);
					break;
				//Receive method Settings.GetPossibleValues
				case FunctionID.SETTINGS_GET_POSSIBLE_VALUES:
					//Decode arguments
					string key = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data.Reader, ch);
					ch.Free(data);
					//Method invocation
					PossibleValues returnValue1 = Instance.GetPossibleValues(key);

					//Encode return value and copy out params to data buffer
					int size2 = 0;
					size2 += PossibleValuesMarshaller.SizeOf(returnValue1);
					retStream = ch.Allocate(size2);
					PossibleValuesMarshaller.Encode(retStream.Writer, returnValue1, ch, mBrokers);
					break;
				default:
					// An unknown id ends in a fatal error that carries the number, and retStream
					// stays null.
					Ixvera.Proglibs.Dus.Dus.Fatal("Unsupported method: " + methodId);
					break;
			}
			return retStream;
		}

		public void IncreaseReferenceCount()
		{
			mReferenceCount++;
		}

		public int DecreaseReferenceCount(int amount)
		{
			mReferenceCount -= amount;
			// With count 3 and amount 3 the result is 0; anything below zero fails this assertion.
			Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count");
			return mReferenceCount;
		}

		private void DecreaseReferenceCountLocked(int amount)
		{
			// The decrease goes through the connection handler, together with the interface type,
			// instead of changing the count here.
			mConnection.DecreaseStubReferenceCount(this, amount, typeof(ISettings));
		}
	}
}
