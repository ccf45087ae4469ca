/*
 * Event argument classes for AES results: the set-key one carries nothing, while the encrypt and
 * decrypt ones each hold one byte array.
 */
using System;
namespace Bluegiga.BLE.Responses.System
{
    public class AesSetkeyEventArgs : EventArgs
    {
        public AesSetkeyEventArgs()
        {            
        }
    }

    public class AesEncryptEventArgs : EventArgs
    {
        public readonly byte[] data;

        public AesEncryptEventArgs(byte[] data)
        {
            // Keeps the caller's array reference; readonly stops reassignment but not changes to
            // the array's bytes.
            this.data = data;
        }
    }

    public class AesDecryptEventArgs : EventArgs
    {
        public readonly byte[] data;

        public AesDecryptEventArgs(byte[] data)
        {
            this.data = data;
        }
    }
}
