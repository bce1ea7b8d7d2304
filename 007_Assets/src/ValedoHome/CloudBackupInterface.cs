namespace ValedoHome
{
    /// <summary>
    /// A cloud back-end that the CloudBackupManager backs the save data up to and restores it from.
    /// </summary>
    public interface CloudBackupInterface
    {
        /// <summary>
        /// Operations report their result through the callback rather than a return value.
        /// </summary>
        void Login(BoolDelegate callback);

        void Logout(BoolDelegate callback);

        void Backup(BoolDelegate callback);

        void Restore(BoolDelegate callback);

        bool IsAvailable();

        void HasBackup(BoolDelegate callback);

        void LastBackupTime(StringDelegate callback);

        string GetError();
    }
}
