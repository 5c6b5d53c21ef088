/// <summary>
/// Declares the module name constant and the enums that the marshallers send as Int32 values, so
/// each member's number is its wire value.
/// </summary>
internal struct Defines
{
	public const string ModuleName = "FILEEXPORTERI";
}

namespace Ixvera.IFace.Fileexporteri
{
	public enum EmailResultValue
	{
		Ok = 0,
		HostnameNotFound = 1,
		UnableToConnect = 2,
		UnableToLogin = 3,
		TransferAborted = 4,
		FileTooLarge = 5,
		OtherError = 6,
	}

	public enum ErrorDetails
	{
		DestinationHostNotFound = 0,
		AccessDenied = 1,
	}

	public enum ForwardMethod
	{
		Lpr = 0,
		Ipp = 1,
	}

	public enum FtpResultValue
	{
		Ok = 0,
		UnableToConnect = 1,
		UnableToChangedir = 2,
		UnableToUpload = 3,
		HostnameNotFound = 4,
		UnableToLogin = 5,
		TransferAborted = 6,
		OtherError = 7,
	}
}
