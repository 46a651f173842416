/*
 * Base class that looks up common sibling components once and reuses the result on later reads.
 * Each property checks its private field with Unity's object truth test and calls GetComponent
 * only when the field is null or refers to a destroyed component, then stores whatever
 * GetComponent returned. Subclasses read these properties like the built-in shortcuts they hide,
 * in any order, and nothing is shared between instances.
 */
using UnityEngine;

namespace UnityToolbag
{
    /**
     * Monobehaviour which caches some common Component references upon lookup.
     */
    public abstract class CacheBehaviour : MonoBehaviour
    {
        /// <summary>
        /// NonSerialized keeps every cache field out of scene and prefab data, so each instance
        /// starts with all of them null; HideInInspector keeps them out of the Inspector.
        /// </summary>
        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.Animation _animation;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.AudioSource _audio;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.Camera _camera;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.Collider _collider;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.Collider2D _collider2D;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.ConstantForce _constantForce;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.GUIText _guiText;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.GUITexture _guiTexture;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.HingeJoint _hingeJoint;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.Light _light;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.NetworkView _networkView;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.ParticleSystem _particleSystem;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.Renderer _renderer;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.Rigidbody _rigidbody;

        [System.NonSerialized]
        [HideInInspector]
        UnityEngine.Rigidbody2D _rigidbody2D;

        // Cached Components

        public new Animation animation {
            get {
                // The conditional uses UnityEngine.Object's implicit bool, which is false for null
                // and for destroyed objects, so a removed Animation is looked up again. If the
                // GameObject has no Animation, the stored value stays null and every read repeats
                // the lookup.
                return _animation ?
                    _animation : _animation = GetComponent<Animation>();
            }
        }

        /// <summary>
        /// The assignment expression yields the component it stores, so the first read fills the
        /// cache and returns it in one step. Because 'new' hides rather than overrides, a reference
        /// typed as Component or MonoBehaviour still reaches the base member, not this one.
        /// </summary>
        public new AudioSource audio {
            get {
                return _audio ?
                    _audio : _audio = GetComponent<AudioSource>();
            }
        }

        public new Camera camera {
            get {
                return _camera ?
                    _camera : _camera = GetComponent<Camera>();
            }
        }

        public new Collider collider {
            get {
                return _collider ?
                    _collider : _collider = GetComponent<Collider>();
            }
        }

        /// <summary>
        /// Collider and Collider2D are cached separately, so a GameObject can expose either, both
        /// or neither.
        /// </summary>
        public new Collider2D collider2D {
            get {
                return _collider2D ?
                    _collider2D : _collider2D = GetComponent<Collider2D>();
            }
        }

        public new ConstantForce constantForce {
            get {
                return _constantForce ?
                    _constantForce : _constantForce = GetComponent<ConstantForce>();
            }
        }

        public new GUIText guiText {
            get {
                return _guiText ?
                    _guiText : _guiText = GetComponent<GUIText>();
            }
        }

        public new GUITexture guiTexture {
            get {
                return _guiTexture ?
                    _guiTexture : _guiTexture = GetComponent<GUITexture>();
            }
        }

        public new HingeJoint hingeJoint {
            get {
                return _hingeJoint ?
                    _hingeJoint : _hingeJoint = GetComponent<HingeJoint>();
            }
        }

        public new Light light {
            get {
                return _light ?
                    _light : _light = GetComponent<Light>();
            }
        }

        public new NetworkView networkView {
            get {
                return _networkView ?
                    _networkView : _networkView = GetComponent<NetworkView>();
            }
        }

        public new ParticleSystem particleSystem {
            get {
                return _particleSystem ?
                    _particleSystem : _particleSystem = GetComponent<ParticleSystem>();
            }
        }

        /// <summary>
        /// The lookup is by base type, so whichever Renderer subtype GetComponent finds first, such
        /// as a SpriteRenderer, is what gets cached.
        /// </summary>
        public new Renderer renderer {
            get {
                return _renderer ?
                    _renderer : _renderer = GetComponent<Renderer>();
            }
        }

        public new Rigidbody rigidbody {
            get {
                return _rigidbody ?
                    _rigidbody : _rigidbody = GetComponent<Rigidbody>();
            }
        }

        /// <summary>
        /// A cache is replaced only once its component is destroyed, so adding a second Rigidbody2D
        /// later does not change what this returns.
        /// </summary>
        public new Rigidbody2D rigidbody2D {
            get {
                return _rigidbody2D ?
                    _rigidbody2D : _rigidbody2D = GetComponent<Rigidbody2D>();
            }
        }
    }
}
