using System.Runtime.InteropServices;

namespace ElroTia.AlraDex
{
	/// <summary>
	/// Values cross into native code as integers, so each member's number must stay fixed;
	/// reordering or inserting members silently changes meaning on the other side.
	/// </summary>
	public enum ElevationMode//note: must match definition
	{
		RequiresElevation = 0,
		Disallowed = NoElevationRequired,
		NoElevationRequired = 1
	}

	public enum RegistryMode//note: must match definition
	{
		WindowsRegistry = 0,
		User = LocalRegfile,//the user's own file, kept on disk
		LocalRegfile = 1
	}

	public enum RegistrationMode//note: must match definition
	{
		AllUsers = 0,
		Disk = CurrentUserOnly,//this user only, kept on disk
		CurrentUserOnly = 1
	}

	public enum RegisterResult//note: must match definition
	{
		Success = 0,
		Fail = 1,
		Fail_ReachedMaxInstallCount = 2,
		Fail_InvalidRegistration = 3,
		LocalServerFail = 4,
		FinaliseFail = 5
	}

	public enum VerifyRegistrationResult//note: must match definition
	{
		Success=0,
		Unregistered=1,
		FailedConnect=Inconclusive,//the license server could not be reached
		Inconclusive=2
	}

	public enum UnregisterResult//note: must match definition
	{
		Success=0,
		/// <summary>
		/// Fail takes the value 1 implicitly, from following Success = 0.
		/// </summary>
		Fail
	}

	public enum VerifyInstallResult//note: must match definition
	{
		Verified = 0,
		Inconclusive = 1,
		Failed = 2
	}




	/// <summary>
	/// Marshalled as one-byte booleans, so native code must pass a single byte per flag, not a
	/// four-byte BOOL.
	/// </summary>
	public delegate void CheckForUpdateCompleteDelegate(
		[MarshalAs(UnmanagedType.U1)] bool succeeded,
		[MarshalAs(UnmanagedType.U1)] bool update_available,
		string p_new_version);


	public delegate void InitialiseCompleteDelegate(
		[MarshalAs(UnmanagedType.U1)] bool result,
		string p_result_text);

	public delegate void InstallCompleteDelegate(
		[MarshalAs(UnmanagedType.U1)] bool result,
		string p_result_text);

	public delegate void RegisterCompleteDelegate(
		RegisterResult result,
		string p_result_text);

	public delegate void VerifyRegistrationCompleteDelegate(
		VerifyRegistrationResult result,
		string p_result_text);

	public delegate void UnregisterCompleteDelegate(
		UnregisterResult result,
		string p_result_text);

	public delegate void VerifyInstallCompleteDelegate(
		VerifyInstallResult result,
		string p_result_text);

	/// <summary>
	/// Takes no arguments; handlers must query the client list themselves.
	/// </summary>
	public delegate void LocalServerClientListChangedHandler();
}
