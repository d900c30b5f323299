/*
 * Dispatches named events to registered callbacks of two shapes: no arguments, or a params object
 * array. Every registration, removal and post turns the name into a pair of name and handler type,
 * so one name used with both shapes holds two separate entries, and a post reaches only handlers
 * of its own shape. Handlers under one entry are kept as a single multicast delegate and run in
 * the order they were added.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public static class NotificationCenter
{



    public delegate void ParameterlessHandler();
    public delegate void ParamsHandler(params object[] arg);

    /// <summary>
    /// Keyed by any name paired with a handler type; one multicast delegate per name and handler type.
    /// </summary>
    private static Dictionary<object, Delegate> _listeners = new Dictionary<object, Delegate>();


    public static void AddObserver(object name, ParameterlessHandler listener)
	{
		AddListener(name, listener);
	}
	public static void AddObserver(object name, ParamsHandler listener)
	{
		AddListener(name, listener);
	}

	private static void AddListener(object name, Delegate listener)
	{
		// The pair compares by both fields, so "Start" with ParameterlessHandler and "Start" with
		// ParamsHandler are different keys; the delegate's runtime type must equal the typeof used
		// when removing and posting.
		name = new KeyValuePair<object, Type>(name, listener.GetType());
		Delegate d;
        if (!_listeners.TryGetValue(name, out d))
        {
            _listeners[name] = listener;
        }
        else
        {
            // Combine appends, so adding the same handler twice makes it run twice per post.
            _listeners[name] = Delegate.Combine(d, listener);
        }
    }
    
    public static void RemoveObserver(object name, ParameterlessHandler listener)
    {
        name = new KeyValuePair<object, Type>(name, typeof(ParameterlessHandler));
        Delegate d;
        if (!_listeners.TryGetValue(name, out d))
        {
            return;
        }

        d = Delegate.Remove(d, listener);
        // Removing the last handler gives null, and the entry is dropped so later posts return
        // early; removing a handler that was never added leaves d unchanged.
        if (d == null)
        {
            _listeners.Remove(name);
        }
        else
        {
            _listeners[name] = d;
        }
    }

    public static void RemoveObserver(object name, ParamsHandler listener)
    {
        name = new KeyValuePair<object, Type>(name, typeof(ParamsHandler));
        Delegate d;
        if (!_listeners.TryGetValue(name, out d))
        {
            return;
        }

        d = Delegate.Remove(d, listener);
        if (d == null)
        {
            _listeners.Remove(name);
        }
        else
        {
            _listeners[name] = d;
        }
    }
    
    public static void PostNotification(object name)
    {
        name = new KeyValuePair<object, Type>(name, typeof(ParameterlessHandler));
        Delegate d;
        if (!_listeners.TryGetValue(name, out d))
        {
            return;
        }

        // The invocation list is a snapshot, so handlers added or removed during the loop don't
        // change this post; each runs in its own try, so one exception is logged by message and
        // the rest still run.
        var del = d.GetInvocationList();
        for (int i = 0; i < del.Length; i++)
        {
            var action = del[i] as ParameterlessHandler;
            if (action == null)
            {
                continue;
            }

            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError("Post notification error " + e.Message);
            }
        }
    }

    public static void PostNotification(object name, params object[] args)
    {
        name = new KeyValuePair<object, Type>(name, typeof(ParamsHandler));
        Delegate d;
        if (!_listeners.TryGetValue(name, out d))
        {
            return;
        }

        var del = d.GetInvocationList();
        for (int i = 0; i < del.Length; i++)
        {
            var action = del[i] as ParamsHandler;
            if (action == null)
            {
                continue;
            }

            try
            {
                action(args);
            }
            catch (Exception e)
            {
                Debug.LogError("Post notification error " + e.Message);
            }
        }
    }
}
