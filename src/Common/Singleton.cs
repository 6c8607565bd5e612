/*
 * Shared base pieces: a lazily created per-type singleton that the managers here derive from, a
 * logger that forwards to Debug.Log, and a buffer that holds only the most recent items.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>One lazily made object of T, reached as Instance or instance.</summary>
public class Singleton<T> where T : new()
{
    static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new T();
            }
            return s_instance;
        }
    }

    public static T instance { get { return Instance; } }
}

namespace TsiU
{
    /// <summary>
    /// Adds nothing, so TSingleton&lt;X&gt;.Instance is the same object as
    /// Singleton&lt;X&gt;.Instance, because the static field belongs to Singleton&lt;X&gt;.
    /// </summary>
    public class TSingleton<T> : Singleton<T> where T : new()
    {
    }
}

public enum LogColor { Red, Green, Blue }

public static class Debuger
{
    public static void Log(string msg)
    {
        Debug.Log(msg);
    }

    public static void Log(string msg, LogColor color)
    {
        Debug.Log(msg);
    }
}

/// <summary>Keeps the last capacity items; the oldest drops out when full.</summary>
public class RingBuffer<T>
{
    int capacity;
    List<T> items = new List<T>();

    public RingBuffer(int capacity)
    {
        this.capacity = capacity;
    }

    public void Add(T item)
    {
        // The oldest item is removed before the new one is added, so with capacity 3, adding a, b,
        // c and d leaves b, c, d.
        if (items.Count == capacity)
        {
            items.RemoveAt(0);
        }
        items.Add(item);
    }

    public List<T> GetList()
    {
        // Returns a copy, so a caller can change the list without touching the buffer.
        return new List<T>(items);
    }
}
