using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using Holoville.HOTween;

/// <summary>
/// A function scheduled to be called on an object after a delay
/// </summary>
public class _TimedObject
{
    public MethodInfo myMethod;
    public object[] myParams;
    public object myCaller;
    public int myMsecDelay;
    public bool isRealTimeBased;
    public int originalDelay;
    public bool repeat;
    public bool isPaused;

    public _TimedObject(MethodInfo pMethod, object pMyCaller , float pSecDelay , bool pIsRealTimeBased , bool pRepeat , object[] pParams)
    {
        myMethod = pMethod;
        myCaller = pMyCaller;
        myMsecDelay = ((int)(pSecDelay * 1000));
        originalDelay = myMsecDelay;
        isRealTimeBased = pIsRealTimeBased;
        repeat = pRepeat;
        myParams = pParams;
        isPaused = false;
    }
}
/// <summary>
/// The TimeManager is built so it can call any function on any object (instead of using Invoke from within a monobehaviour
/// This is especially usful for "combat" objects like weapons and guns
/// </summary>
public class TimeManager
{		
	static private List<_TimedObject> _aTimedFunction;

    /// <summary>
    /// Initialize the timed function list
    /// </summary>
    public static void Init ()
	{
		_aTimedFunction = new List<_TimedObject>(10);
    }

    /// <summary>
    /// Called from within the DragonTD script (but normally by the normal Unity Update()
    /// </summary>
    public static void Update ()
    {
        _UpdateTimedCalls((int)(Time.deltaTime * 1000));
    }

    private static void _UpdateTimeValues (int pDeltaSec)
    {
    }

	
	/// <summary>
	/// Self-call function that updates all of the timed function added (functions that are called when an X amount of seconds passed)
	/// </summary>
	/// <param name="pDeltaMsec">P delta msec.</param>
	private static void _UpdateTimedCalls (int pDeltaMsec)
	{

        for (int i = 0; i < _aTimedFunction.Count; i++)
        {
            if (_aTimedFunction[i].myCaller == null || (_aTimedFunction[i].myCaller is UnityEngine.Object && (UnityEngine.Object)_aTimedFunction[i].myCaller == null))
            {
                _aTimedFunction.RemoveAt(i);
                i--;
                Debug.Log("Remove timed function, caller null");
                continue;
            }
            else
            {
                //if the object is currently paused
                if(_aTimedFunction[i].isPaused ) continue;


                _aTimedFunction[i].myMsecDelay -= _aTimedFunction[i].isRealTimeBased ? (int)(Time.unscaledDeltaTime * 1000) : pDeltaMsec;

                if (_aTimedFunction[i].myMsecDelay <= 0)
                {
                    if (_aTimedFunction[i].myParams != null)
                    {
                        if (_aTimedFunction[i].myParams.Length > 0)
                        {
						    try
							{
								_aTimedFunction[i].myMethod.Invoke(_aTimedFunction[i].myCaller, _aTimedFunction[i].myParams);
							}
							catch
							{
								Debug.Log("Timed Param Function Error: ");
								Debug.Log("Caller: " + _aTimedFunction[i].myCaller + ", Params: " + _aTimedFunction[i].myParams.Length);
							}
                        }
                        else
                        {
                            _aTimedFunction[i].myMethod.Invoke(_aTimedFunction[i].myCaller, null);
                        }
                    }
                    else
                    {
                        _aTimedFunction[i].myMethod.Invoke(_aTimedFunction[i].myCaller, null);
                    }
                    if (_aTimedFunction[i].repeat == false)
                    {
                        _aTimedFunction.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        _aTimedFunction[i].myMsecDelay = _aTimedFunction[i].originalDelay;
                    }
                }
            }
        }
    }

	
	/// <summary>
	/// Adds a timed function that calls pSecDelay seconds from now with no arguments.
	/// </summary>
	/// <param name="pStrMethod">Method name</param>
	/// <param name="pMyCaller">Callee.</param>
	public static void AddTimedFunction(string pStrMethod, object pMyCaller, float pSecDelay)
	{
		AddTimedFunction(pStrMethod, pMyCaller, pSecDelay, true, false);
	}

	/// <summary>
	/// Adds a timed function that calls pSecDelay seconds from now with arguments.
	/// </summary>
	/// <param name="pStrMethod">Method name</param>
	/// <param name="pMyCaller">Callee.</param>
	public static void AddTimedFunction(string pStrMethod, object pMyCaller, float pSecDelay, params object[] pParams)
	{
		AddTimedFunction(pStrMethod, pMyCaller, pSecDelay, true, false, pParams);
	}
	
	/// <summary>
	/// Adds a timed function that calls pSecDelay seconds from now with pParams arguments, you can specify wether this function triggers over and over (repeat = true)
	/// </summary>
	/// <param name="pStrMethod">Method name</param>
	/// <param name="pMyCaller">Caller</param>
	/// <param name="pSecDelay">Seconds delay</param>
	/// <param name="pRepeat">Wether it repeats or not</param>
	/// <param name="pParams">Arguments</param>
	public static void AddTimedFunction(string pStrMethod, object pMyCaller, float pSecDelay, bool pIsRealTimeBased, bool pRepeat, params object[] pParams)
	{
		if (_aTimedFunction == null || pMyCaller == null)
		{
            throw new System.Exception("Could not add new timed function: " + _aTimedFunction + " : " + pMyCaller);
        }


        _aTimedFunction.Add(new _TimedObject(pMyCaller.GetType().GetMethod(pStrMethod), pMyCaller, pSecDelay , pIsRealTimeBased , pRepeat, pParams));
    }
	
	/// <summary>
	/// Removes the timed function.
	/// </summary>
	/// <param name="pStrMethod">P string method.</param>
	public static void RemoveTimedFunction(string pStrMethod, object pMyCaller)
	{	
		_TimedObject aE = _aTimedFunction.Find(element => (element.myCaller == pMyCaller && element.myMethod == pMyCaller.GetType().GetMethod(pStrMethod)));
		
		if (aE != null)
		{
            if (aE.myMethod == pMyCaller.GetType().GetMethod(pStrMethod))
            {
                _aTimedFunction.Remove(aE);
            }
        }
    }

    public static void RemoveAllTimedFunctions()
    {
        _aTimedFunction.Clear();
        _aTimedFunction = new List<_TimedObject>(10);
    }

}
