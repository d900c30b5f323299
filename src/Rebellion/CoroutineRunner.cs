/*
 * Wraps one Unity coroutine so it can be stopped later: StartRoutine runs the body on the given
 * MonoBehaviour with the callback passed in, and StopRoutine stops it if a handle is recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion{
    public class CoroutineRunner  
    {
        public delegate IEnumerator CoroutineBody(Action callback);
        private MonoBehaviour owner;
        private Coroutine routine;

        /// <summary>
        /// A second start overwrites the stored handle without stopping the earlier coroutine.
        /// </summary>
        public void StartRoutine(MonoBehaviour owner_, CoroutineBody body, Action callback){
            owner = owner_;
            routine = owner.StartCoroutine(body(callback));
        }

        public void StopRoutine(){
            if(routine != null){
                owner.StopCoroutine(routine);
                routine = null;
            }
        }

        
    }
}
