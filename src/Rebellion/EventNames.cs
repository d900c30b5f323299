/*
 * Gathers the event names as string constants. Because they are const fields, each value is
 * compiled into the code that uses it, so changing one means rebuilding those callers. A listener
 * matches only the exact string.
 */
using UnityEngine;

namespace Rebellion
{
    // Const string for eventsystem
    public class EventNames
    {
        public const string UpdateExtract = "UPDATE_EXTRACT";
        public const string ExtractFinish = "EXTRACT_FINISH";
        public const string UpdateDownload = "UPDATE_DOWNLOAD";
        public const string UpdateFileError = "UPDATE_FILE_ERROR";
        public const string UpdateDownloadOnFileComplete = "UPDATE_DOWNLOAD_ONFILECOMPLETE";
        public const string UpdateProgress = "UPDATE_PROGRESS";
        public const string UpdateFinish = "UPDATE_FINISH";
        public const string LoadConfigFinish = "LOAD_CONFIG_FINISH";
        public const string GameInitFinish = "GAME_INIT_FINISH";
        public const string LoginSuccess = "LOGIN_SUCCESS";
        public const string LoginNameChange = "LOGIN_NAME_CHANGE";
        public const string LoginHeadChange = "LOGIN_HEAD_CHANGE";
        /// <summary>
        /// These last three values repeat their field names instead of the upper-case, underscore
        /// form used above.
        /// </summary>
        public const string DiamondUpdate = "DiamondUpdate";
        public const string GoldUpdate = "GoldUpdate";
        public const string TicketUpdate = "TicketUpdate";
    }

}
