using System.Collections.Generic;
using UnityEngine;


//caches WaitForSeconds objects. Will not create garbage with .NET 3.5
//along with a few extra yielders that don't seem to be included in unity (as of 2013/04/15)
//use Yielders.Get(float) to yield seconds without generating garbage
//or use Yielders.EndOfFrame to yield until end of frame
//or Yielders.FixedUpdate to yield until fixed update (if needed)
public static class Yielders
{
    public static WaitForEndOfFrame EndOfFrame
    {
        get { return _endOfFrame; }
    }
    public static WaitForFixedUpdate FixedUpdate
    {
        get { return _fixedUpdate; }
    }
    /// <summary>
    /// Returns a shared WaitForSeconds per duration, so the same instance may be yielded by several
    /// coroutines at once.
    /// </summary>
    public static WaitForSeconds Get(float seconds)
    {
        // Keys are exact float values, so 0.5f and 0.50001f each get their own cached instance;
        // the dictionary only grows.
        if (!_timeInterval.ContainsKey(seconds)) _timeInterval.Add(seconds, new WaitForSeconds(seconds));
        return _timeInterval[seconds];
    }
    readonly static Dictionary<float, WaitForSeconds> _timeInterval = new Dictionary<float, WaitForSeconds>(256);
    readonly static WaitForEndOfFrame _endOfFrame = new WaitForEndOfFrame();
    readonly static WaitForFixedUpdate _fixedUpdate = new WaitForFixedUpdate();
}
