using System;
using Microsoft.AspNetCore.DataProtection;

namespace Brimerel.IXVERIO.Communications.Helpers
{
    /// <summary>
    /// Represents a key storage class used in caching and storage of encrypted API keys
    /// </summary>
    public class KeyStorage
    {
        private readonly IDataProtector _dataProtector;

        /// <summary>
        /// Initializes a <see cref="KeyStorage"/>
        /// </summary>
        public KeyStorage(
            IDataProtectionProvider provider,
            String protectorPurpose,
            String storageFolder)
        {
            StorageFolder = storageFolder;
            // The purpose string scopes this protector. A KeyStorage created with a different
            // purpose cannot unprotect these values.
            _dataProtector = provider.CreateProtector(protectorPurpose);
        }

        /// <summary>
        /// Gets the storage folder used in the <see cref="KeyStorage"/>
        /// </summary>
        public String StorageFolder { get; }

        /// <summary>
        /// Decrypts a string using the underlying <see cref="IDataProtector"/>
        /// </summary>
        /// <param name="encryptedString"></param>
        /// <returns></returns>
        public String DecryptString(String encryptedString)
        {
            return _dataProtector.Unprotect(encryptedString);
        }

        /// <summary>
        /// Protects and Stores a input string into a <see cref="Environment"/> variable of type <see cref="EnvironmentVariableTarget.Machine"/>
        /// </summary>
        /// <param name="input"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public Boolean ProtectAndStoreString(
            String input,
            String keyName)
        {
            // The value is protected before storage, so the environment variable only ever holds
            // protected text.
            var protectedString = ProtectString(input);
            return StoreProtectedString(protectedString, keyName);
        }

        /// <summary>
        /// Protects a input string and returns the protected string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public String ProtectString(String input)
        {
            return _dataProtector.Protect(input);
        }

        /// <summary>
        /// Retrieves and Decrypts a <see cref="Environment"/> variable
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public String RetrieveAndDecryptstring(String keyName)
        {
            // Only the machine-level variable is read. A user- or process-level variable with the
            // same name is ignored.
            var protectedString = Environment.GetEnvironmentVariable(keyName, EnvironmentVariableTarget.Machine);
            // A missing, empty or whitespace-only value throws here rather than being passed to
            // Unprotect.
            if (String.IsNullOrWhiteSpace(protectedString))
            {
                throw new Exception($"Cannot find {keyName} in {EnvironmentVariableTarget.Machine}!");
            }

            // Unprotect throws if the payload was altered or was protected under another purpose,
            // application name or key ring.
            return _dataProtector.Unprotect(protectedString);
        }

        /// <summary>
        /// Stores a provided protected string into a <see cref="Environment"/> variable of 
        /// <see cref="EnvironmentVariableTarget.Machine"/> target type
        /// </summary>
        /// <param name="protectedString"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public Boolean StoreProtectedString(
            String protectedString,
            String keyName)
        {
            // Writing machine-level variables on Windows needs administrative rights, so failures
            // surface as exceptions. The method otherwise always returns true.
            Environment.SetEnvironmentVariable(keyName, protectedString, EnvironmentVariableTarget.Machine);
            return true;
        }
    }
}
