/*
 * Writes an exception, prefixed by the given class and method names, as one line of debug output.
 */
using System;
using System.Diagnostics;

namespace JalriDex.com.welvinor.taltalix.core.Analytics
{
    public class TaltalixLog
    {
        public static void LogException(String ClassName,String MethodName,Exception e)
        {
            Debug.WriteLine(ClassName + " " + MethodName + ": " + e);
        }
    }
}
