/*
 * Posts a login form to the login/ios endpoint and, on success, keeps the returned session and
 * marks the state as logged in to the game server. It then posts that session to userCode and logs
 * the user code it gets back. Both server replies use an error field where 0 means success, with
 * results under data.
 */
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class GameCenterLogin : Singleton<GameCenterLogin>
    {
        private string sessionId;

        public string SessionId
        {
            get { return sessionId; }
        }

        private LoginState state = LoginState.NotLogin;

        public LoginState State
        {
            get { return state; }
        }
        
        
        public void Login(LoginPayload payload)
        {
            Debug.Log("GameCenter Payload " + payload.Form);
            HttpClient.PostJson("login/ios", payload.Form).Done(OnLoginResponse, (e) => Debug.LogError("Login game server error"));
        }

        private void OnLoginResponse(JsonData response)
        {
            // A nonzero error logs and returns, so sessionId and state keep their previous values.
            if ((int)response["error"] != 0)
            {
                Debug.LogError("Login game server error");
                return;
            }

            sessionId = (string)response["data"]["session"];
            Debug.Log("session " + sessionId);
            // State is set before the userCode request, so it stays LoginGameServer even if that
            // request fails.
            state = LoginState.LoginGameServer;
            WWWForm form = new WWWForm();
            form.AddField("session",sessionId);
            HttpClient.PostJson("userCode", form).Done((data) => { 
                if ((int)data["error"] != 0)
                {
                    Debug.LogError("Get userCode error " + (string)data["msg"]);
                    return;
                }
                string userCode = (string)data["data"]["userCode"];
                Debug.Log("userCode = " + userCode);
            }, (e) => {});
        }
    }
}
