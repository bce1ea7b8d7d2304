/*
 * Backup service that can't be used on this platform: every callback request reports failure at
 * once, IsAvailable returns false, LastBackupTime returns an empty string, and GetError returns a
 * fixed explanation.
 */
using UnityEngine;

namespace ValedoHome
{
    public class CloudBackupInterfaceIPhone : MonoBehaviour, CloudBackupInterface
    {
        public void Login(BoolDelegate callback)
        {
            callback(false);
        }

        public void Logout(BoolDelegate callback)
        {
            callback(false);
        }

        public void Backup(BoolDelegate callback)
        {
            callback(false);
        }
        
        public void Restore(BoolDelegate callback)
        {
            callback(false);
        }

        public bool IsAvailable()
        {
            return false;
        }

        public void HasBackup(BoolDelegate callback)
        {
            callback(false);
        }

        public void LastBackupTime(StringDelegate callback)
        {
            callback(string.Empty);
        }

        /// <summary>
        /// The message is constant, so callers get the same text whichever call failed.
        /// </summary>
        public string GetError()
        {
            return "WE CANNOT USE THE IPHONE INTERFACE WHEN WE'RE NOT USING AN IPHONE";
        }
    }
}
