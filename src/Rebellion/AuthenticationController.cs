/*
 * Starts Game Center authentication when the component starts, sending the signed payload to the
 * game-server login and logging any error. It can also download bytes and save them to the
 * persistent data folder.
 */
using System;
using System.IO;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class AuthenticationController : MonoBehaviour
    {
        private string sessionId;

        void Start()
        {
            Authenticate();
        }

        public void Authenticate()
        {
            GameCenterAuth.Instance.BeginAuthenticate((payload) => GameCenterLogin.Instance.Login(payload), (error) => Debug.Log("Authenticae error :" + error));
        }

        public void Download()
        {
            HttpClient.Download("download", "11111").Done(bytes =>
            {
                Debug.Log(bytes.Length);
                // Each successful download overwrites the file named data under
                // Application.persistentDataPath.
                File.WriteAllBytes(string.Format("{0}/{1}", Application.persistentDataPath, "data"), bytes);
            }, exception => { Debug.Log(exception.Message); });
        }

        public void Version()
        {

        }
        
        void LoginTest(LoginPayload payload)
        {
            Debug.Log("GameCenter Payload " + payload.Form);
            HttpClient.PostJson("loginTest", payload.Form).Done(response => { }, exception => { });
        }

    }
}
