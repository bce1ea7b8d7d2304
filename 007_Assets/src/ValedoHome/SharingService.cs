namespace ValedoHome
{
	/// <summary>
	/// Shares a file by e-mail: the device's mail composer opens with the file attached and the subject filled in.
	/// </summary>
	public class SharingService
	{
		public void ShareFile(string path, string mimeType, string subject)
		{
			DebugHelpers.Log("Sharing \"{0}\" ({1}) by e-mail", path, mimeType);
			// The recipient and body are left empty. A false return is only logged, and the caller
			// isn't told.
			if(!Email.EmailManager.Instance.SendWithAttachedData(string.Empty, subject, string.Empty, path))
				DebugHelpers.LogWarning("Could not share \"{0}\"", path);
		}
	}
}
