/*
 * Game module that decides at construction whether the hot-update check runs. With useHotUpdate
 * false it reports finished at once; otherwise it creates a persistent GameStartupResCheck object.
 * It keeps a static list of ready resource paths that the checker fills, and FinishUpdate ends the
 * check by destroying checkObject and broadcasting UPDATE_FINISH.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Rebellion
{
    public class ResourceManager : GameModule
    {
        public const string BaseUrl = "http://resserver.example/res/";
        private GameObject checkObject;
        private static bool useHotUpdate = false;
        private static bool checkOnce = true;
        private static bool hasStartedCheck = false;
        public static string dataPath;
        private static List<string> readyResources = new List<string>();
        private bool isFinished;
        public bool IsFinished
        {
            get { return isFinished; }
        }
        public ResourceManager()
        {
            if (useHotUpdate)
            {
                CheckUpdate();
            }
            else
            {
                isFinished = true;
                GameManager.Instance.ResUpdateFinish();
            }
        }

        #region 检查热更资源
        private void CheckUpdate()
        {
            // The flags are static, so with checkOnce set, any later instance skips creating a
            // second checker object.
            if (checkOnce && hasStartedCheck)
            {
                return;
            }

            hasStartedCheck = true;
            CreateResCheck();
        }

        private void CreateResCheck()
        {
            checkObject = new GameObject("GameStartupResCheck");
            checkObject.AddComponent<GameStartupResCheck>();
            // DontDestroyOnLoad keeps the checker running across scene loads until FinishUpdate
            // destroys it.
            UnityEngine.Object.DontDestroyOnLoad(checkObject);
        }
        #endregion
        //获取默认可下载目标目录
        public static void SetDataPath(string path)
        {
            dataPath = path;
        }
        public bool IsResourceReady(string resName)
        {
            // With hot update off every resource reports not ready, and MarkResourceReady ignores
            // its calls.
            if (false == useHotUpdate)
            {
                return false;
            }

            return readyResources.Contains(resName);
        }

        public void MarkResourceReady(string resName)
        {
            if (false == useHotUpdate)
            {
                return;
            }
            if (!readyResources.Contains(resName))
            {
                readyResources.Add(resName);
            }
        }

        public void FinishUpdate()
        {
            UnityEngine.Object.Destroy(checkObject);
            isFinished = true;
            EventBus.Broadcast("UPDATE_FINISH");
        }

    }
}
