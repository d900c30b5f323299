/*
 * Runs a tutorial as a queue of GuideOperator steps and gives those steps shared access to the
 * guide's UI. StartGuide loads the "guide" bundle, fills the queue through GuideLoader and starts
 * the first step. Each later DequeueOperator call starts the next step and records it, and once
 * the queue is empty it reports task progress. Steps can look up UI images by ButtonType and can
 * register, query and remove named targets. When the object is destroyed, Cleanup runs on every
 * step that was started.
 */
using Rebellion.AssetBundles;
using Rebellion.Util;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion.GameGuide
{
    public class GameGuide : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it holds the most recently awakened guide and is null before any Awake.
        /// </summary>
        static GameGuide _instance;
        public static GameGuide Instance { get { return _instance; } }
        public const string GUIDEBUNDLEFILENAME = "guide";

        public enum GuideState
        {
            Running,
            End,
        }
        /// <summary>
        /// Steps not started yet, kept in loader order. It is only filled inside StartGuide's
        /// bundle callback.
        /// </summary>
        private Queue<GuideOperator> _opQueue;

        public GuideState State
        {
            get
            {
                // End means no step is left to start. The step started last may still be running.
                if (_opQueue.Count <= 0)
                {
                    return GuideState.End;
                }
                return GuideState.Running;
            }
        }
        /// <summary>
        /// Every step already handed to Execute, in start order. OnDestroy cleans up exactly these.
        /// </summary>
        private List<GuideOperator> _dequeueOps = new List<GuideOperator>();
        /// <summary>
        /// _targets and _targetTypes share keys. AddTarget and RemoveTarget change both together.
        /// </summary>
        private readonly Dictionary<string, GameObject> _targets = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, GuideTargetType> _targetTypes = new Dictionary<string, GuideTargetType>();

        private GuideUIDialog _dialog;
        private Canvas _gameCanvas;
        private Canvas _gameMessageCanvas;

        private HighLightFocusTarget _highLightFocusTarget;

        private void Awake()
        {
            _instance = this;

            // Awake needs scene objects named "GameMessageCanvas" and "GameCanvas", plus children
            // "Mask" and "Dialog" on this object.
            _gameMessageCanvas = GameObject.Find("GameMessageCanvas").GetComponent<Canvas>();
            _gameCanvas = GameObject.Find("GameCanvas").GetComponent<Canvas>();
            _highLightFocusTarget = transform.Find("Mask").GetComponent<HighLightFocusTarget>();
            _dialog = transform.Find("Dialog").GetComponent<GuideUIDialog>();
        }

        public GuideUIDialog Dialog
        {
            get { return _dialog; }
        }

        public Canvas MessageCanvas
        {
            get { return _gameMessageCanvas; }
        }

        public HighLightFocusTarget HighlightMask
        {
            get { return _highLightFocusTarget; }
        }

        private void Start()
        {
        }

        /// <summary>
        /// 开始引导
        /// </summary>
        public void StartGuide()
        {
            // Queue creation and the first step wait until the bundle has loaded, so before that
            // the queue is still unset.
            AssetBundleManager.LoadBundleWithDependencies(GUIDEBUNDLEFILENAME, false).Done((bundle) =>
            {
                _opQueue = GuideLoader.LoadGuide(GUIDEBUNDLEFILENAME);
                DequeueOperator();
            });
        }

        void OnEnable()
        {
        }

        /// <summary>
        /// Returns the pending steps of type T in queue order. The queue itself is not changed.
        /// </summary>
        public List<GuideOperator> GetOperators<T>() where T : GuideOperator
        {
            List<GuideOperator> ops = new List<GuideOperator>();
            foreach (var item in _opQueue)
            {
                if (item is T)
                {
                    ops.Add(item);
                }
            }
            return ops;
        }


        /// <summary>
        /// Like GetOperators, but over the steps already started.
        /// </summary>
        public List<GuideOperator> GetDequeueOperators<T>() where T : GuideOperator
        {
            List<GuideOperator> ops = new List<GuideOperator>();
            foreach (var item in _dequeueOps)
            {
                if (item is T)
                {
                    ops.Add(item);
                }
            }
            return ops;
        }


        /// <summary>
        /// 开始引导模块
        /// </summary>
        public void DequeueOperator()
        {
            if (_opQueue.Count > 0)
            {
                // The step is recorded before Execute so that a step that calls back into the
                // guide during Execute is already in the started list.
                GuideOperator op = _opQueue.Dequeue();
                _dequeueOps.Add(op);
                Debug.Log("Operator Name: " + op.GetKey());
                op.Execute();
            }
            else
            {
                Debug.LogError("no op");
                // With no step left, task progress is updated with (1, 1).
                ModuleLocator.Get<PlayerData>().UpdateTaskProgress(1, 1);
            }
        }

        public Image GetImageByType(ButtonType type)
        {
            switch (type)
            {
                case ButtonType.LeftJoystick:
                    // Each case finds the control's Image under GameCanvas. The last case looks in
                    // the hero select window.
                    return _gameCanvas.GetComponentInChildren<UnityStandardAssets.CrossPlatformInput.Joystick>().GetComponent<Image>();
                case ButtonType.ShootButton:
                    return _gameCanvas.GetComponentInChildren<ActionButtonUI>().transform.Find("Image").GetComponent<Image>();
                // SwitchButton has no image and returns null, the same as any unknown type.
                case ButtonType.SwitchButton:
                    return null;
                case ButtonType.AbilityButton:
                    return _gameCanvas.GetComponentInChildren<AbilityButtonUI>().GetComponent<Image>();
                case ButtonType.SelectHeroButton:
                    return BasementController.Instance.GetComponentInChildren<SelectHeroWindow>().transform.Find("Panel").Find("RightPanel").Find("SelectButton").GetComponent<Image>();

                default:
                    return null;
            }
        }

        public void AddTarget(string id, GuideTargetType type, GameObject button)
        {
            // Dictionary.Add throws on a duplicate id. Since _targets is added first, a duplicate
            // there stops before the type is stored.
            _targets.Add(id, button);
            _targetTypes.Add(id, type);
        }

        public void RemoveTarget(string id)
        {
            // Unknown ids are ignored by Remove.
            _targets.Remove(id);
            _targetTypes.Remove(id);
        }

        public GameObject GetTarget(string id)
        {
            if (_targets.TryGetValue(id, out GameObject go))
            {
                return go;
            }
            else
            {
                return null;
            }
        }

        public GuideTargetType GetTargetType(string id)
        {
            if (_targetTypes.TryGetValue(id, out GuideTargetType type))
            {
                return type;
            }
            else
            {
                // Ids that are not registered give None instead of throwing.
                return GuideTargetType.None;
            }
        }

        private void OnDestroy()
        {
            Debug.LogError("end game guide");
            // Steps still in the queue never ran, so only started ones get Cleanup.
            foreach (var item in _dequeueOps)
            {
                item.Cleanup();
            }
        }
    }
}
