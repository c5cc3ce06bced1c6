/*
 * Runs a callback once after a delay, with each Set restarting the countdown, so a burst of calls
 * collapses into one callback fired delayMilliseconds after the last. The callback runs on a
 * thread-pool thread and receives whatever State holds when it fires.
 */
using System;
using System.Threading;

namespace MelbeMex.Sys 
{
	public class DelayedExecute : IDisposable 
  {
    public delegate void CallBackDelegate(object sender, object state);
    public event CallBackDelegate CallBack;

    private object _state;
    private int _delayMilliseconds = 500;

    private Timer _timer;

    private bool _resetStop;

    public DelayedExecute( int delayMilliseconds, object state, bool resetStop)
    {
      _delayMilliseconds = delayMilliseconds;
      _state = state;
      _resetStop = resetStop;
    }

    public object State
    {
      get
      {
        return _state;
      }
      set
      {
        _state = value;
      }
    }

    public void Set()
    {
      if (_timer == null)
      {
        _timer = new Timer(new TimerCallback(TimerCallbackMethod), null, _delayMilliseconds, Timeout.Infinite);
      }
      else
      {
        _timer.Change(_delayMilliseconds, Timeout.Infinite);
      }
    }
    
    /// <summary>
    /// Cancels a pending callback; when resetStop is false the countdown restarts at once, so Reset
    /// then behaves like Set. Before the first Set it does nothing.
    /// </summary>
    public void Reset()
    {
      if (_timer != null)
      {
        _timer.Change(Timeout.Infinite, Timeout.Infinite);
        if (!_resetStop)
        {
          _timer.Change(_delayMilliseconds, Timeout.Infinite);
        }
      }
    }
    
    private void TimerCallbackMethod(object state)
    {
      if (CallBack != null)
      {
        CallBack(this, _state);
      }
    }
    #region IDisposable Members

    public void Dispose()
    {
      if (_timer != null)
      {
        _timer.Change(Timeout.Infinite, Timeout.Infinite);
        _timer.Dispose();
        _timer = null;
      }
    }

    #endregion
   

   
  }
}
