/*
 * Keeps one lazily created instance that holds the payload and error callbacks for a Game Center
 * sign-in. After the local user authenticates, a signature is requested from
 * Online.GameCenterSignature, whose results arrive in static handlers. Those handlers carry no
 * captured state, so they reach the stored callbacks through Instance. BeginAuthenticate must
 * therefore store the callbacks before the signature is requested.
 */
using System;
using AOT;
using UnityEngine;

namespace Rebellion
{
    public class GameCenterAuth
    {
        private Action<LoginPayload> onPayload;

        public Action<LoginPayload> OnPayload
        {
            get { return onPayload; }
        }

        private Action<string> onError;

        public Action<string> OnError
        {
            get { return onError; }
        }

        private static GameCenterAuth instance;

        public static GameCenterAuth Instance
        {
            get
            {
                if (instance == null)
                    instance = new GameCenterAuth();

                return instance;
            }
        }

        /// <summary>
        /// A later call replaces the stored pair, so only the most recent caller receives the
        /// result.
        /// </summary>
        public void BeginAuthenticate(Action<LoginPayload> payloadCallback, Action<string> errorCallback)
        {
            onPayload = payloadCallback;
            onError = errorCallback;
            
            Social.localUser.Authenticate(success =>
            {
                // Signature generation is requested without looking at the success value.
                Online.GameCenterSignature.Generate(OnSignatureSucceeded, OnSignatureFailed);
            });
        }

        [MonoPInvokeCallback(typeof(Online.GameCenterSignature.OnFailed))] 
        private static void OnSignatureSucceeded(string publicKeyUrl, ulong timestamp, 
            string signature, string salt, 
            string playerId, string alias, string bundleId)
        {
            // The alias argument is not put into the payload.
            var data = LoginPayload.CreateGameCenterPayload(playerId, bundleId, timestamp, salt, signature, publicKeyUrl);
            if (Instance.OnPayload != null)
                Instance.OnPayload(data);
        }
        
        [MonoPInvokeCallback(typeof(Online.GameCenterSignature.OnFailed))] 
        private static void OnSignatureFailed(string error)
        {
            // A null error callback leaves the failure silent.
            if (Instance.OnError != null)
                Instance.OnError(error);
        }
    }
}
