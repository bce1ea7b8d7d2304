/*
 * Backup service that needs no account or network. Login, logout, backup, restore and HasBackup
 * each log a line to the Unity console and report success synchronously, and IsAvailable always
 * returns true.
 */
using UnityEngine;

namespace ValedoHome
{
    public class DebugCloudBackupInterface : CloudBackupInterface
    {
        /// <summary>
        /// Nothing in this class assigns it, so GetError always returns its initial value.
        /// </summary>
        private string m_error = string.Empty;

        public void Login( BoolDelegate callback )
        {
            Debug.Log( "Debug DebugCloudBackup: Logged in!" );
            callback( true );
        }

        public void Logout( BoolDelegate callback )
        {
            Debug.Log( "Debug DebugCloudBackup: Logged out!" );
            callback( true );
        }

        public void Backup( BoolDelegate callback )
        {
            Debug.Log( "Debug DebugCloudBackup: Backed up!" );
            callback( true );
        }

        public void Restore( BoolDelegate callback )
        {
            Debug.Log( "Debug DebugCloudBackup: Restored!" );
            callback( true );
        }

        public bool IsAvailable()
        {
            Debug.Log( "Debug DebugCloudBackup: IsAvailable!" );
            return true;
        }

        public void HasBackup( BoolDelegate callback )
        {
            Debug.Log( "Debug DebugCloudBackup: HasBackup!" );
            callback( true );
        }

        /// <summary>
        /// Unlike the other calls this one logs nothing and passes back an empty string instead of
        /// a time.
        /// </summary>
        public void LastBackupTime( StringDelegate callback )
        {
            callback( string.Empty );
        }

        public string GetError()
        {
            return m_error;
        }
    }
}
