/*
 * Groups sprite renderers and particle systems into serialized layers. The ExecuteAlways attribute
 * makes the component run in edit mode as well as play mode.
 */
using System;
using UnityEngine;

[ExecuteAlways]
public class MultiplyChildren : MonoBehaviour
{
    [SerializeField] private Layer[] Layers;

    [Serializable]
    private struct Layer
    {
        public SpriteRenderer[] Sprites;
        public ParticleSystem[] ParticleSystems;
    }
}
