/*
 * Exception callback signature and wait result codes, with Error set to -1.
 */
using System;

namespace MelbeMex.Sys.Threading
{
    public delegate void ExceptionThrownEvent(Exception ex);
    
    public enum WaitResult
    { 
        Object_0 = 0,
        Abandoned_0 = 128,
        TimeOut = 258,
        Error = -1
    }
}
