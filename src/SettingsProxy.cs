using System; //BCL
using System.Collections.Generic; //BCL
using System.Linq; //BCL
using Ixvera.Proglibs.Dus; //DUS

namespace Ixvera.IFace.Fileexporteri
{

	internal class SettingsProxy : ISettings, Ixvera.Proglibs.Ipc2.IProxy
	{
		/// <summary>
		/// This flag stops the finalizer from releasing a second time after an explicit
		/// ReleaseReferences.
		/// </summary>
		private bool mDisposed = false;
		private Ixvera.Proglibs.Ipc2.ConnectionHandler mConnectionHandler;
		private readonly IInterfaceBrokers mBrokers;
		private byte mModuleId;

		public int StubId { get; }

		private int mReferenceCount = 1;

		internal SettingsProxy(int stubId, Ixvera.Proglibs.Ipc2.ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
		{
			StubId = stubId;
			mConnectionHandler = connectionHandler;
			mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
		}

		~SettingsProxy()
		{
			try
			{
				if (!mDisposed)
					ReleaseReferences();
			}
			catch (System.Exception)
			{
			}
		}

		public void ReleaseReferences()
		{
			mDisposed = true;

			if (mConnectionHandler.IsConnected)
			{
				// The header plus the int32 count gives 9 + 4 = 13 bytes.
				Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(13);
				Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
				Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
				Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SETTINGS__REMOVE_REF, mConnectionHandler);
				// The whole local count is sent, so the stub subtracts every reference this proxy
				// collected in one step.
				Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, mReferenceCount, mConnectionHandler);
				Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
				mConnectionHandler.Free(answer);
			}

			mConnectionHandler.RemoveProxy(StubId);
		}

		public void IncreaseReferenceCount()
		{
			lock (this)
			{
				mReferenceCount++;
			}
		}

		public List<SettingItem> GetSetting(List<string> keys)
		{
			int size = 9;
			// The key list's encoded size is added to the header so Allocate gets the full request
			// length.
			size += SettingKeysMarshaller.SizeOf(keys);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SETTINGS_GET_SETTING, mConnectionHandler);
			SettingKeysMarshaller.Encode(request.Writer, keys, mConnectionHandler, mBrokers);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			// This is asserted before decoding, since the list can only be read from a received
			// answer.
			Ixvera.Proglibs.Dus.Dus.Assert(answer != null, "The connection was lost unexpectedly during method call but 'Settings.GetSetting' has a return value or out params!");
			// Keys go out through the keys marshaller, but the result comes back through the item
			// marshaller as setting items.
			List<SettingItem> returnValue = SettingItemsMarshaller.Decode(answer.Reader, mConnectionHandler, mBrokers);
			mConnectionHandler.Free(answer);
			GC.KeepAlive(this);
			return returnValue;
		}

		public void SetSetting(List<SettingItem> items)
		{
			int size = 9;
			size += SettingItemsMarshaller.SizeOf(items);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SETTINGS_SET_SETTING, mConnectionHandler);
			SettingItemsMarshaller.Encode(request.Writer, items, mConnectionHandler, mBrokers);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			// No content is decoded here, but the answer is still freed after the call completes.
			mConnectionHandler.Free(answer);
			GC.KeepAlive(this);
		}

		public PossibleValues GetPossibleValues(string key)
		{
			int size = 9;
			// The key goes through the library string marshaller, which takes no brokers argument.
			size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(key);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SETTINGS_GET_POSSIBLE_VALUES, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(request.Writer, key, mConnectionHandler);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			Ixvera.Proglibs.Dus.Dus.Assert(answer != null, "The connection was lost unexpectedly during method call but 'Settings.GetPossibleValues' has a return value or out params!");
			PossibleValues returnValue = PossibleValuesMarshaller.Decode(answer.Reader, mConnectionHandler, mBrokers);
			mConnectionHandler.Free(answer);
			GC.KeepAlive(this);
			return returnValue;
		}

	}
}
