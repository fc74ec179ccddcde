/*
 * Works with Windows X509 certificate stores. One method opens every existing store in every
 * location, and the other adds a certificate file from the Files folder to two current-user
 * stores, with each attempt guarded so one failure does not stop the rest.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace OBNOVO
{
    public class CertInstaller
    {
        public void GetCertificates()
        {
            System.Array storeLocations = Enum.GetValues(typeof(StoreLocation));
            foreach (StoreLocation storeLocation in storeLocations)
            {
                Array storeNames = Enum.GetValues(typeof(StoreName));
                foreach (StoreName storeName in storeNames)
                    {
                        X509Store store = new X509Store(storeName, storeLocation);
                        try
                    {
                        // OpenExistingOnly throws CryptographicException for a store that does not
                        // exist at this location, and the catch moves on to the next.
                        store.Open(OpenFlags.OpenExistingOnly);
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                    }                  
                }
            }
        }

        public void AddCerts()
        {
            try
            {
                AddCert("localMachine");
            }
            catch (Exception)
            {
                
            }
            // A separate try lets the second store be tried even if the first fails; neither
            // failure reaches the caller.
            try
            {
                AddCert("TrustedPublisher");
            }
            catch (Exception)
            {

            }
            
        }
        private void AddCert(string where)
        {
            // The caller names the store, which opens in the current-user location with write
            // access so Add can change it.
            X509Store store = new X509Store(where, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);

            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(@".\Files\cert\mhe_code_sign.cer");

                store.Add(cert);

            //Check we can see our cert
            var storeEnumerator = store.Certificates.GetEnumerator();
            while (storeEnumerator.MoveNext())
            {
                var currentCert = storeEnumerator.Current;
            }
            
            

        }
    }
}
