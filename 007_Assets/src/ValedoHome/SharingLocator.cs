namespace ValedoHome
{
	/// <summary>
	/// Finds the service that shares a file from this device.
	/// </summary>
	public static class SharingLocator
	{
		private static SharingService ms_service;

		/// <summary>
		/// The service is created on first call and reused after that. The check isn't locked.
		/// </summary>
		public static SharingService GetService()
		{
			if(ms_service == null)
				ms_service = new SharingService();
			return ms_service;
		}
	}
}
