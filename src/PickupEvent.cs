/*
 * Declares a serializable UnityEvent whose listeners receive a Character argument.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable] public class PickupEvent : UnityEvent<Character> { }
