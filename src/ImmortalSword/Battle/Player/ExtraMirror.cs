/*
 * A mirror that is broken each time it is enabled: half transparent, with its collider and
 * hit-point counter off. Adding hit points makes it intact again, and each collision it takes
 * costs one point until it breaks.
 */
using UnityEngine;

using ImmortalSword.Common;

namespace ImmortalSword.Battle.Player
{
  public class ExtraMirror : Mirror
  {
    private static readonly Color IntactColor = new Color(1, 1, 1, 1);
    private static readonly Color BrokenColor = new Color(1, 1, 1, 0.5f);

    [SerializeField] private ScrollNumber textHp;

    // currrent state
    private SpriteRenderer _view;
    private Collider2D _collider2d;
    private int _hp;

    public bool Active
    {
      get { return gameObject.activeSelf; }
      set
      {
        gameObject.SetActive(value);
      }
    }

    private void Awake()
    {
      _view = GetComponent<SpriteRenderer>();
      _collider2d = GetComponent<Collider2D>();
    }

    private void OnEnable()
    {
      _hp = 0;
      SetBroken();
    }

    private void SetBroken()
    {
      _view.color = BrokenColor;
      _collider2d.enabled = false;
      textHp.Active = false;
    }

    private void SetIntact()
    {
      _view.color = IntactColor;
      _collider2d.enabled = true;
      textHp.Active = true;
    }

    public void AddHp(int value)
    {
      if (value < 0)
      {
        throw new System.Exception("'value' should be non negative");
      }
      _hp += value;
      // After the addition, _hp <= value means _hp was zero or below before it, so the mirror is
      // restored only when it comes back from broken. For example, 0 + 3 gives 3 <= 3, so it
      // becomes intact; 2 + 3 gives 5 > 3, so nothing changes.
      if (_hp <= value)
      {
        SetIntact();
      }
      textHp.TweenTo(_hp);
    }

    protected override void OnCollisionEnter2D(Collision2D other)
    {
      base.OnCollisionEnter2D(other);
      // The base mirror handles the collision first, then one point is lost; at zero the collider
      // turns off, so no more hits are taken.
      _hp--;      
      textHp.TweenTo(_hp);
      if (_hp <= 0)
      {
        SetBroken();
      }
    }
  }
}
