// Stand-in for the Spine Unity runtime (Spine.Unity): skeleton assets and the components that play them each frame; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    /// <summary>
    /// A skeleton asset, read from a JSON file of the data folder (Resources): its animations with their duration, the
    /// events keyed in them and their bones' rotate timelines in Spine's JSON shape, { "animations": [ { "name": "attack",
    /// "duration": 0.4, "events": [ { "name": "fire", "time": 0.1 } ], "bones": { "arm": { "rotate": [ { "time": 0,
    /// "angle": -90 }, { "time": 1, "angle": 90 } ] } } } ] }; the bones are those that the timelines name. No Spine art
    /// ships: a new asset, or one whose file lists nothing, holds blank data.
    /// </summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        [System.Serializable]
        public class Clip
        {
            public string name;
            public float duration;
            public System.Collections.Generic.List<EventKey> events;
            /// <summary>The "bones" object as JSON text (its keys are bone names).</summary>
            public string bones;
        }

        [System.Serializable]
        public class EventKey
        {
            public string name;
            public float time;
        }

        /// <summary>The animations of the asset's file.</summary>
        public System.Collections.Generic.List<Clip> animations;

        private SkeletonData skeletonData;
        private AnimationStateData stateData;
        private Skeleton skeleton;

        internal SkeletonData Data
        {
            get
            {
                if (skeletonData == null)
                {
                    skeletonData = new SkeletonData { Name = name, Blank = animations == null || animations.Count == 0 };
                    foreach (Clip clip in animations ?? new System.Collections.Generic.List<Clip>())
                    {
                        var keys = new System.Collections.Generic.List<SpineEventArgs>();
                        foreach (EventKey key in clip.events ?? new System.Collections.Generic.List<EventKey>())
                            keys.Add(new SpineEventArgs(key.time, new EventData(key.name)));
                        keys.Sort((x, y) => x.Time.CompareTo(y.Time));
                        var timelines = new ItemList<Timeline>();
                        timelines.Add(new EventTimeline(keys.ToArray()));
                        if (!string.IsNullOrEmpty(clip.bones))
                            AddRotateTimelines(clip.bones, timelines);
                        skeletonData.Animations.Add(new AnimationEntry(clip.name, timelines, clip.duration));
                    }
                }
                return skeletonData;
            }
        }

        private void AddRotateTimelines(string bones, ItemList<Timeline> timelines)
        {
            using (var json = System.Text.Json.JsonDocument.Parse(bones))
                foreach (System.Text.Json.JsonProperty bone in json.RootElement.EnumerateObject())
                {
                    if (!bone.Value.TryGetProperty("rotate", out System.Text.Json.JsonElement rotate))
                        continue;
                    var frames = new System.Collections.Generic.List<float>();
                    foreach (System.Text.Json.JsonElement key in rotate.EnumerateArray())
                    {
                        frames.Add(key.TryGetProperty("time", out System.Text.Json.JsonElement time) ? time.GetSingle() : 0f);
                        frames.Add(key.TryGetProperty("angle", out System.Text.Json.JsonElement angle) ? angle.GetSingle() : 0f);
                    }
                    timelines.Add(new RotateTimeline(skeletonData.FindOrAddBone(bone.Name).Index, frames.ToArray()));
                }
        }

        /// <summary>A skeleton made from the asset's data (its Data lists the animations).</summary>
        public Skeleton GetSkeletonData(bool quiet = false)
        {
            if (skeleton == null)
                skeleton = new Skeleton(Data);
            return skeleton;
        }

        public AnimationStateData GetAnimationStateData()
        {
            if (stateData == null)
                stateData = new AnimationStateData(Data);
            return stateData;
        }
    }

    /// <summary>Holds a skeleton made from skeletonDataAsset; a missing asset gives a blank one.</summary>
    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool valid;
        private Skeleton built;

        /// <summary>
        /// Spine's own Awake builds the skeleton, and Spine's components are awakened before the scripts that read them
        /// in theirs (a figure's SelectHero reads its child's); here it is built at its first read if Awake has not run.
        /// </summary>
        public Skeleton skeleton
        {
            get
            {
                Initialize(false);
                return built;
            }
            set { built = value; }
        }

        public Skeleton Skeleton
        {
            get { return skeleton; }
        }

        public SkeletonDataAsset SkeletonDataAsset
        {
            get { return skeletonDataAsset; }
        }

        public virtual void Awake()
        {
            Initialize(false);
        }

        /// <summary>Builds the skeleton (again, with overwrite) from the asset.</summary>
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
                return;
            if (skeletonDataAsset == null)
                skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            skeleton = new Skeleton(skeletonDataAsset.GetAnimationStateData().SkeletonData);
            valid = true;
        }

        public virtual void LateUpdate()
        {
        }
    }

    /// <summary>A skeleton whose AnimationState advances every frame by the frame's time times timeScale.</summary>
    public class SkeletonAnimation : SkeletonRenderer
    {
        public AnimationState state;
        public bool loop;
        public float timeScale = 1f;

        private string animationName;

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        /// <summary>The animation on track 0; setting it plays that animation (null clears the track).</summary>
        public string AnimationName
        {
            get
            {
                if (!valid)
                    return animationName;
                TrackEntry entry = state.GetCurrent(0);
                return entry == null ? null : entry.Animation.Name;
            }
            set
            {
                animationName = value;
                if (!valid)
                    return;
                if (string.IsNullOrEmpty(value))
                    state.ClearTrack(0);
                else
                    state.SetAnimation(0, value, loop);
            }
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
                return;
            base.Initialize(overwrite);
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(animationName))
                state.SetAnimation(0, animationName, loop);
        }

        public void Update()
        {
            Update(Time.deltaTime);
        }

        /// <summary>
        /// Poses the skeleton's bones at its tracks' times as they stand (a time set by code, as an aim's, applies as set),
        /// then advances the tracks.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (!valid)
                return;
            state.Apply(skeleton);
            state.Update(deltaTime * timeScale);
        }
    }

    /// <summary>A skeleton shown in the UI; plays like SkeletonAnimation.</summary>
    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public float timeScale = 1f;
        public bool freeze;

        private Skeleton skeleton;
        private AnimationState state;

        public SkeletonDataAsset SkeletonDataAsset
        {
            get { return skeletonDataAsset; }
        }

        private bool IsValid
        {
            get { return skeleton != null; }
        }

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        /// <summary>A new GameObject under parent holding a SkeletonGraphic of the asset.</summary>
        public static SkeletonGraphic NewSkeletonGraphicGameObject(SkeletonDataAsset skeletonDataAsset, Transform parent)
        {
            var go = new GameObject("New Spine GameObject");
            go.transform.SetParent(parent, false);
            var graphic = go.AddComponent<SkeletonGraphic>();
            graphic.skeletonDataAsset = skeletonDataAsset;
            graphic.Initialize(false);
            return graphic;
        }

        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite)
                return;
            if (skeletonDataAsset == null)
                skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            AnimationStateData data = skeletonDataAsset.GetAnimationStateData();
            skeleton = new Skeleton(data.SkeletonData);
            state = new AnimationState(data);
        }

        public void Update()
        {
            Update(Time.deltaTime);
        }

        public void Update(float deltaTime)
        {
            if (!IsValid || freeze)
                return;
            state.Update(deltaTime * timeScale);
        }
    }

    /// <summary>
    /// Keeps its GameObject on a bone of a skeleton (skeletonRenderer, or the one it hangs under): each LateUpdate it
    /// takes the bone's angle, mirrored when the skeleton is flipped in x, and with followSkeletonFlip also its flip
    /// (scale y -1, and its place mirrored in x: the stand-in's bones have no place, so it keeps its own). A bone that
    /// the skeleton lacks leaves it where it is.
    /// </summary>
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;
        public bool followBoneRotation = true;
        public bool followSkeletonFlip = true;

        private Vector3 setupPosition;

        private void Awake()
        {
            if (skeletonRenderer == null)
                skeletonRenderer = GetComponentInParent<SkeletonRenderer>();
            setupPosition = transform.localPosition;
        }

        public void LateUpdate()
        {
            Bone bone = skeletonRenderer == null || string.IsNullOrEmpty(boneName) ? null : skeletonRenderer.Skeleton.FindBone(boneName);
            if (bone == null)
                return;
            bool flip = bone.Skeleton.FlipX;
            if (followBoneRotation)
                transform.rotation = skeletonRenderer.transform.rotation * Quaternion.Euler(0f, 0f, bone.WorldRotationX);
            if (followSkeletonFlip)
            {
                transform.localScale = new Vector3(1f, flip ? -1f : 1f, 1f);
                if (transform.parent == skeletonRenderer.transform)
                    transform.localPosition = new Vector3(flip ? -setupPosition.x : setupPosition.x, setupPosition.y, setupPosition.z);
            }
        }
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Skeleton skeleton, Color color)
        {
            skeleton.R = color.r;
            skeleton.G = color.g;
            skeleton.B = color.b;
            skeleton.A = color.a;
        }

        public static Color GetColor(this Skeleton skeleton)
        {
            return new Color(skeleton.R, skeleton.G, skeleton.B, skeleton.A);
        }
    }
}
