/*
 * Wraps a WWWForm of login fields for posting to the server. One factory fills the Game Center
 * signature fields, and the other fills a single id field.
 */
using UnityEngine;

namespace Rebellion
{
    public class LoginPayload
    {
        public WWWForm Form;

        public static LoginPayload CreateGameCenterPayload(string playerId, string bundleId, ulong timestamp,
            string salt, string signature, string publicKeyUrl)
        {
            var formData = new WWWForm();
            // The Service field tells this payload apart from the id form, which has no such
            // field.
            formData.AddField("Service", "GameCenter");
            formData.AddField("PlayerId", playerId);
            formData.AddField("BundleId", bundleId);
            // WWWForm fields take strings, so the ulong timestamp is written out with ToString.
            formData.AddField("Timestamp", timestamp.ToString());
            formData.AddField("Salt", salt);
            formData.AddField("Signature", signature);
            formData.AddField("PublicKeyUrl", publicKeyUrl);
            
            return new LoginPayload()
            {
                Form = formData
            };
        }
        
        /// <summary>
        /// Builds a form containing only the given id.
        /// </summary>
        public static LoginPayload CreateIdPayload(string id)
        {
            var formData = new WWWForm();
            formData.AddField("id", id);
            
           
            return new LoginPayload()
            {
                Form = formData
            };
        }
    }
}
