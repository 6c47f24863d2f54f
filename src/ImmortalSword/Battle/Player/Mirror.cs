using UnityEngine;

namespace ImmortalSword.Battle.Player
{
  /// <summary>
  /// A reflecting surface. Its collider sits on a reflecting layer, so the aim preview and the
  /// swords bounce off it; every sword that hits it rings.
  /// </summary>
  public class Mirror : MonoBehaviour
  {
    protected virtual void OnCollisionEnter2D(Collision2D other)
    {
      Game.AudioPlayer.PlayMirrorHit();
    }
  }
}
