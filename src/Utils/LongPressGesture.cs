using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Collections;
using System;

namespace Utils {
    // Detecta o clique em um gameobject continuado
    public class LongPressGesture : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        // Variável que armazena a corrotina no início do clique respectivo ao evento, para que possa ser parada depois
        private Coroutine clickCoroutine = null;

        // Detecta o tempo para ter realizado a ação de click continuado
        public float ThreshHold = 0.3f;

        // Detecta a ação ocorrida no click do obj com sua respectiva função
        [SerializeField]
        private LongPressEvent onLongPressed = new LongPressEvent();
        
        // Detecta a ação após o clique no obj com sua respectiva função
        [SerializeField]
        private LongPressReleaseEvent onLongPressReleased = new LongPressReleaseEvent();
        
        // Booleano que identifica se o clique foi solto
        private bool pressReleased = false;

        // Booleano que identifica se o click foi continuado
        private bool isPressed = false;


        // Função que identifica quando há o clique
        public void OnPointerDown(PointerEventData eventData)
        {
            // A negative hold time is rejected before any state is reset, so the flags of the
            // previous press stay as they were.
            if (ThreshHold < 0)
            {
                Debug.LogError("Invalid threshold");
                return;
            }

            Debug.Log(name + "Game Object Click in Progress");

            // A new press cancels any wait still running, so only one timer exists at a time.
            if(clickCoroutine != null)
            {
                StopCoroutine(clickCoroutine);
                clickCoroutine = null;
            }

            // Both flags are cleared so the new press starts fresh; an isPressed left true by the
            // last hold would otherwise block the event.
            pressReleased = false;
            isPressed = false;

            clickCoroutine = StartCoroutine(WaitForLongPress());
        }

        private IEnumerator WaitForLongPress()
        {
            // The realtime wait ignores Time.timeScale, so a hold still completes while the game
            // is paused at timeScale 0.
            yield return new WaitForSecondsRealtime(ThreshHold);

            if(pressReleased)
            {
                yield break;
            }

            if(isPressed)
            {
                yield break;
            }

            Debug.Log("Long Pressed");

            onLongPressed.Invoke();

            // Marks that the hold fired, so OnPointerUp raises the release event only after a long
            // press; a short tap raises neither event.
            isPressed = true;
            
            // The routine has finished, so OnPointerUp has nothing to stop.
            clickCoroutine = null;
        }

        // Função para identificar se o clique foi parado
        public void OnPointerUp(PointerEventData eventData)
        {
            Debug.Log(name + " No longer being clicked");

            // Letting go before ThreshHold seconds stops the wait, so onLongPressed never fires
            // for that press.
            if (clickCoroutine != null)
            {
                StopCoroutine(clickCoroutine);
                clickCoroutine = null;
            }

            if (isPressed)
            {
                onLongPressReleased.Invoke();
            }

            pressReleased = true;
        }

        // Criando classe LongPressEvent para identificar quando o evento do click ocorrer
        [Serializable]
        public class LongPressEvent : UnityEvent
        {

        }

        // Criando classe LongPressReleaseEvent para identificar quando o evento do click parar
        [Serializable]
        public class LongPressReleaseEvent : UnityEvent
        {

        }
    }
}
