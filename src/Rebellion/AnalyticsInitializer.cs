/*
 * Game module that starts the analytics tracker for Android from its constructor, so tracking
 * begins as soon as the module is created.
 */
using UnityEngine;



namespace Rebellion

{
    public class AnalyticsInitializer : GameModule

    {

        /*************************** 生命周期函数 ***************************/

        #region



        public AnalyticsInitializer()

        {

            PlatformInit();

        }



        #endregion



        #region



        private void PlatformInit()

        {

            Umeng.AnalyticsTracker.Initialize("YOUR_UMENG_APP_KEY" , "Android");

        }



        #endregion

    }

}
