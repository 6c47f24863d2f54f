/*
 * Text label for one number. Its type picks the sign, "+" for Treat and "-" for anything else, and
 * the value is formatted with LargeNumber.
 */
using ImmortalSword.Common;
using UnityEngine;

namespace ImmortalSword.Battle.Damage
{
    public class DamageView : MonoBehaviour
    {
        [SerializeField] private TextMesh text;

        private NumberType _type;
        public NumberType Type => _type;

        public void SetType(NumberType type)
        {
            _type = type;
        }

        public void SetValue(double value)
        {
            // The prefix reads _type, so SetType must be called before SetValue.
            var prefix = _type == NumberType.Treat ? "+" : "-";
            text.text = prefix + LargeNumber.Format(value);
        }
    }
}
