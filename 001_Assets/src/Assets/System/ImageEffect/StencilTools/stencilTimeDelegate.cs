/*
 * Callback signature taking one boolean state; it declares no behavior.
 */
using UnityEngine;
public delegate void stencilTimeDelegate(bool state);
