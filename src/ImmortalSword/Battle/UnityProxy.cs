/*
 * Holds two UnityEvents set in the inspector, one for initialization and one for release.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ImmortalSword.Battle
{
  public class UnityProxy : MonoBehaviour
  {
    public UnityEvent onInit;
    public UnityEvent onRelease;
  }
}
