using UnityEngine;

namespace DraraNor
{
    public class UnityLogger
    {
        public static void Init()
        {
            // Routes the DraraNor log, warning and error output to the Unity console.
            Logger.logger = Debug.Log;
            Logger.warnLogger = Debug.LogWarning;
            Logger.errorLogger = Debug.LogError;
        }
    }
}
