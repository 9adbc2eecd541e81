/*
 * Thin subclasses of UnityEvent with one or two type arguments, adding no members.
 */
using UnityEngine.Events;

public class CustomEvent<T> : UnityEvent<T>
{ }

public class CustomEvent<T0, T1> : UnityEvent<T0, T1>
{ }
