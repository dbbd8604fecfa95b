// Stand-in for the game's MonoSingleton<T>: the newest awakened instance of T answers Instance.
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance { get; set; }

    protected virtual void Awake() => Instance = (T)this;
}
