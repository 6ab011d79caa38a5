/*
 * Declares three parameterless calls that implementers provide: SetTime, Init and Kill.
 */
using UnityEngine;

public interface ITimable
{
    void SetTime();
    void Init();
    void Kill();
}
