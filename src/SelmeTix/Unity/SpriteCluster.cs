/*
 * Applies one color or shared material to every SpriteRenderer under this object at once. The
 * renderers are collected once in Awake, so renderers added later are not affected. The initial
 * property values come from the first renderer found.
 */
using UnityEngine;

namespace SelmeTix.Unity
{
    /// <summary>
    /// Sprite集群组件
    /// </summary>
    public class SpriteCluster : MonoBehaviour
    {
        private SpriteRenderer[] _sprites;

        private Color _color;

        private Material _sharedMaterial;

        private void Awake()
        {
            this._sprites = this.GetComponentsInChildren<SpriteRenderer>();
            // With no renderers the color stays default and the material stays null; the setters
            // then only store the value.
            if (this._sprites.Length == 0)
            {
                return;
            }

            var first = this._sprites[0];
            this._color = first.color;
            this._sharedMaterial = first.sharedMaterial;
        }

        public Color Color
        {
            get => this._color;
            set
            {
                this._color = value;
                foreach (var sprite in this._sprites)
                {
                    sprite.color = value;
                }
            }
        }

        public Material SharedMaterial
        {
            get => this._sharedMaterial;
            set
            {
                this._sharedMaterial = value;
                foreach (var sprite in this._sprites)
                {
                    sprite.sharedMaterial = value;
                }
            }
        }
    }
}
