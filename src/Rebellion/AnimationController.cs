/*
 * Maps game requests such as "play attack", "aim this way", "shake", "recoil" and "flash a colour"
 * onto a Spine skeleton, a shader property block and optional tweens on a child transform. Logical
 * animation names are resolved through AnimationDef entries, which record whether a name is backed
 * by an aim-blended pair ("-0" plus "-1"), three direction variants ("_0" to "_2") or a "-2" sword
 * variant. PlayAnimation is the single entry point that picks the real Spine animation and track,
 * and the promise and event wrappers hook Spine track callbacks onto its result. Aiming state is
 * shared as a 0-to-1 value that Rotate, Shake and the mixed animations all write into the track
 * time of track 1. Shake and recoil run as DOTween sequences tagged with string ids, so a new call
 * or a Stop call can kill the earlier tweens by id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using Spine;
using Spine.Unity;
using Promises;

namespace Rebellion
{
    /// <summary>
    /// Awake expects a Renderer on this object and a SkeletonAnimation on it or a child; both are
    /// read without null checks here and in most methods.
    /// </summary>
    public class AnimationController : MonoBehaviour
    {
        /// <summary>
        /// One logical animation as the game names it, plus flags telling PlayAnimation which real
        /// Spine animation names back it.
        /// </summary>
        [System.Serializable]
        public class AnimationDef
        {
            public string   name;
            /// <summary>
            /// Set when the skeleton has "name-0", which plays on the entry's track, and "name-1",
            /// which plays on track 1 with its time driven by the aim angle.
            /// </summary>
            [HideInInspector] public bool isMixed;
            /// <summary>
            /// Set when the skeleton has "name_0", "name_1" and "name_2" variants, chosen from the
            /// movement direction.
            /// </summary>
            [HideInInspector] public bool isDirection;
            /// <summary>
            /// Set when a "name-2" variant exists; it is played instead when the weapon is attached
            /// to the left hand.
            /// </summary>
            [HideInInspector] public bool isSword;
            /// <summary>
            /// Spine track the main animation plays on; 0 is both the field default and the only
            /// value ReloadAnimationDef assigns.
            /// </summary>
            public int trackIndex;
        }

        /// <summary>
        /// Optional; recoil methods return at once when it is unset, and Recoil also reads its
        /// parent's matrix, so it needs a parent.
        /// </summary>
        public Transform        RecoilNode;

        protected SkeletonAnimation             skeletonAnimation;
        /// <summary>
        /// Filled from AnimationDefList only in Awake, so PlayAnimation does not see a later
        /// ReloadAnimationDef until the next Awake.
        /// </summary>
        protected Dictionary<string, AnimationDef>  animationDefs = new Dictionary<string, AnimationDef>();

        //boss 장검은 이름 뒤에 무조건 -2가 붙는다.
        private const string    SWORD_IDENTIFIER = "-2";
        private const string    CAST_STATE = "cast";
        /// <summary>
        /// Track that holds the "-1" half of a mixed animation; Rotate and the shake tweens write
        /// the aim angle into its track time.
        /// </summary>
        private const int       MIXED_TRACK = 1;
        /// <summary>
        /// Entries landing on this track get an empty animation queued behind them, so they fade
        /// out after one run.
        /// </summary>
        private const int       SWORD_TRACK = 2;

        /// <summary>
        /// Aim as a fraction from 0 (straight down) through 0.5 (horizontal) to 1 (straight up),
        /// used directly as seconds of track time on track 1.
        /// </summary>
        private float               m_angle;
        private Vector2             m_movementDirection;
        /// <summary>
        /// Starts at the enum's default value; only ChangeAttachedHand changes it.
        /// </summary>
        private HandSide       m_currentAttachedHand;

        private Renderer            m_renderer;
        
        /// <summary>
        /// One block reused for every colour flash; _ChangeColor and ResetColor only toggle and
        /// fill it.
        /// </summary>
        private MaterialPropertyBlock               m_materialHandler;
        private int                                 m_shaderSwitch;
        private int                                 m_shaderPure;
        [SerializeField]
        private List<AnimationDef>  AnimationDefList;
        protected bool              isShaking;
        protected bool              isRecoiling;  

        /// <summary>
        /// Aim angle without any shake offset; Rotate updates it and shake recovery and StopShake
        /// return the track to it.
        /// </summary>
        private float               m_angleBeforeShake;
        private Vector3             m_recoilOriginalPosition;
        /// <summary>
        /// Shared scratch buffer for GetMixedAnimationName, so building names allocates only the
        /// final string.
        /// </summary>
        StringBuilder               m_sb            = new StringBuilder(32);
        private void Awake()
        {
            m_renderer = GetComponent<Renderer>();
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
            
            // A name that appears twice in the list keeps the later entry.
            foreach( var animationDef in AnimationDefList)
            {
                animationDefs[animationDef.name] = animationDef;
            }

            m_materialHandler = new MaterialPropertyBlock();
            m_shaderSwitch = Shader.PropertyToID("_Switch");
            m_shaderPure = Shader.PropertyToID("_Pure");

            // Clearing the start animation means nothing plays until PlayAnimation is called.
            if ( skeletonAnimation.valid )
            {
                skeletonAnimation.AnimationName = null;
            }

            // Loop flags are passed per call to SetAnimation instead.
            skeletonAnimation.loop = false;
            
            if( RecoilNode )
            {
                // Captured once here; RecoilRecovery and StopRecoil always return the node to this
                // position.
                m_recoilOriginalPosition = RecoilNode.localPosition;
            }
        }

        void Start()
        {
            // A default mix of 0 makes every animation change cut instantly unless a call sets its
            // own mix.
            if( skeletonAnimation.AnimationState != null)
                skeletonAnimation.AnimationState.Data.DefaultMix = 0;
        }

        public void ClearTracks()
        {
            // Empties tracks 0 to 2 with zero mix, so the skeleton drops to its setup pose on all
            // tracks this class uses.
            if ( skeletonAnimation.AnimationState != null)
            {
                skeletonAnimation.AnimationState.SetEmptyAnimation(0, 0f);
                skeletonAnimation.AnimationState.SetEmptyAnimation(1, 0f);
                skeletonAnimation.AnimationState.SetEmptyAnimation(2, 0f);
            }
        }

        public void ReloadAnimationDef()
        {
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();

            // Rebuilds AnimationDefList from every animation in the skeleton data by folding
            // suffixed variants into one logical name.
            Spine.ItemList<Spine.AnimationEntry> animations = skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations;

            AnimationDefList = new List<AnimationDef>(animations.Count);

            using (Spine.ItemList<Spine.AnimationEntry>.Enumerator enumerator = animations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Spine.AnimationEntry cur = enumerator.Current;
                    var animation = new AnimationDef();
                    bool isMixed = false;
                    bool isDirection = false;
                    bool isSword = false;

                    animation.name = cur.Name;
                    // For example "attack-0" and "attack-1" both become "attack" with isMixed; the
                    // cut is at the first '-', so a base name containing '-' is shortened further.
                    if(animation.name.Contains("-0") || animation.name.Contains("-1"))
                    {
                        animation.name = animation.name.Substring(0, animation.name.IndexOf('-'));
                        isMixed = true;
                    }
                    else if(animation.name.Contains("_0") || animation.name.Contains("_1") || animation.name.Contains("_2"))
                    {
                        animation.name = animation.name.Substring(0, animation.name.IndexOf('_'));
                        isDirection = true;
                    }

                    // Only the first variant seen creates an entry; for "attack-1" after
                    // "attack-0" this check fails and the name is skipped.
                    if ( AnimationDefList.Find( x => x.name == animation.name )  == null)
                    {
                        // A name such as "slash-2" matches neither branch above, so it reaches
                        // here with its suffix still on.
                        if(animation.name.Contains(SWORD_IDENTIFIER))
                        {
                            isSword = true;
                            animation.name = animation.name.Substring(0, animation.name.IndexOf('-'));

                            // If "slash" already has an entry it is only flagged isSword;
                            // otherwise a new sword entry named "slash" is created, and a plain
                            // "slash" seen later is then skipped as a duplicate.
                            AnimationDef TempAnimtion = AnimationDefList.Find(x => x.name == animation.name);
                            if (TempAnimtion != null)
                            {
                                TempAnimtion.isSword = true;
                                continue;
                            }
                        }
                        
                        var newAnimation    = new AnimationDef();
                        newAnimation.name   = animation.name;
                        newAnimation.isMixed= isMixed ;
                        newAnimation.isDirection = isDirection;
                        newAnimation.isSword = isSword;
                        
                        // Both listed names get track 0, which every other name already has by
                        // default.
                        switch( animation.name )
                        {
                            case "attack":
                                newAnimation.trackIndex = 0;
                                break;
                            case "hurt":
                                newAnimation.trackIndex = 0;
                                break;

                            default:
                                break;
                        }

                        AnimationDefList.Add(newAnimation);

                        Debug.Log(animation.name);
                    }
                }
            }

            // The sort order depends only on the names, not on the order Spine lists the
            // animations.
            AnimationDefList.Sort( (x, y) => x.name.CompareTo(y.name) );
        }

        public bool HasAnimation( string name )
        {
            // Reads the list rather than the dictionary, so it reflects ReloadAnimationDef at
            // once, and it takes logical names such as "attack", not "attack-0".
            return AnimationDefList.Find(x => x.name == name) != null;
        }

        public void Pause(bool pause)
        {
            if(skeletonAnimation.AnimationState != null)
                skeletonAnimation.AnimationState.TimeScale = pause ? 0 : 1f;
        }

        public void SetTimeScale(float timeScale)
        {
            if(skeletonAnimation.AnimationState != null)
                skeletonAnimation.AnimationState.TimeScale = timeScale;
        }

        /// <summary>
        /// The promise is rejected at once for unknown names; otherwise it resolves true on
        /// completion or false on interruption, whichever fires first.
        /// </summary>
        public Promise2<bool> PlayAnimationWithPromise(string animationName, bool bLoop = false, float timeScale = 1)
        {
            Promise2<bool>   promise = new Promise2<bool>();
            Spine.TrackEntry trackEntry = PlayAnimation(animationName, bLoop, timeScale);

            if(trackEntry == null)
            {
                Debug.LogFormat( "Animation {0} not found.", animationName );
                promise.Reject( new AnimationException(animationName) );
                return promise;
            }

            // For a looping animation Complete fires on every loop; the state check keeps only the
            // first resolution. These handlers are never removed.
            trackEntry.Complete     += (Spine.TrackEntry trackEntry_)   =>
                                        {
                                            if(promise.CurState != PromiseState.Resolved )
                                                promise.Resolve(true);
                                        };
            // An interruption after a completion is ignored because the promise is already
            // resolved.
            trackEntry.Interrupt    += (Spine.TrackEntry trackEntry_)   =>
                                        {
                                            if(promise.CurState != PromiseState.Resolved )
                                                promise.Resolve(false);
                                        };

            return promise;
        }

        public virtual Spine.TrackEntry PlayAnimation(string animationName, bool bLoop, float timeScale = 1)
        {
            AnimationDef animationDef;
            // The key is the logical name, for example "attack", never "attack-0" or "walk_1".
            if ( ! animationDefs.TryGetValue(animationName, out animationDef) ) 
            {
                Debug.LogWarningFormat( "Animation {0} not found.", animationName );
                return null;
            }

            // A plain animation on track 0 removes any aim overlay left on track 1 by an earlier
            // mixed animation; the overlay would keep posing the skeleton otherwise.
            if( animationDef.isMixed == false && animationDef.trackIndex == 0)
            {
                skeletonAnimation.state.SetEmptyAnimation( MIXED_TRACK, -1f );
                skeletonAnimation.state.ClearTrack( MIXED_TRACK );
            }
        
            Spine.TrackEntry track_Entry = null;

            // The hand check comes first, so a sword animation that is also mixed plays only its
            // "-2" variant while the left hand is attached, without the track 1 overlay.
            if( animationDef.isSword && m_currentAttachedHand == HandSide.Left)
            {
                track_Entry = skeletonAnimation.state.SetAnimation( animationDef.trackIndex, animationName + SWORD_IDENTIFIER, bLoop );
            }
            else if( animationDef.isMixed ) 
            {
                track_Entry = PlayMixedAnimation(animationDef, m_angle, bLoop);
            }
            else if( animationDef.isDirection )
            {
                track_Entry = PlayDirectionAnimation(animationDef, bLoop);
            }
            else
            {
                // A one-shot restarts from the start on every call.
                if (false == bLoop)
                {
                    track_Entry = skeletonAnimation.state.SetAnimation( animationDef.trackIndex, animationName, bLoop );
                }
                else
                {
                    // A loop that is already current on its track is kept as is, so calling this
                    // each frame does not reset it.
                    TrackEntry current = skeletonAnimation.state.GetCurrent(animationDef.trackIndex);
                    if (null != current && current.Animation.Name == animationName)
                    {
                        track_Entry = current;
                    }
                    else
                    {
                        track_Entry = skeletonAnimation.state.SetAnimation( animationDef.trackIndex, animationName, bLoop );
                    }
                }
            }
            
            // Queues an empty animation with a 0.1 second mix, delayed by the clip's duration, so
            // one run of the clip fades out.
            if (SWORD_TRACK == track_Entry.TrackIndex)
            {
                skeletonAnimation.state.AddEmptyAnimation( track_Entry.TrackIndex, 0.1f, track_Entry.Animation.Duration );
            }
                
            // Only the main entry gets the scale; the mixed track 1 entry created by
            // PlayMixedAnimation keeps its own.
            track_Entry.TimeScale = timeScale;
            return track_Entry;
        }

        Spine.TrackEntry    PlayMixedAnimation(AnimationDef animationDef, float angle, bool bLoop)
        {
            // Plays "name-0" as the main body animation on the entry's track and returns that
            // entry to the caller.
            Spine.TrackEntry    anim = skeletonAnimation.state.SetAnimation( animationDef.trackIndex, GetMixedAnimationName(animationDef.name, 0), bLoop );

            // Plays "name-1" on track 1 and starts it at the aim angle; for a horizontal aim that
            // is 0.5 seconds into the clip.
            skeletonAnimation.state.SetAnimation( MIXED_TRACK, GetMixedAnimationName(animationDef.name, 1), bLoop ).TrackTime = angle;

            return anim;
        }

        Spine.TrackEntry     PlayDirectionAnimation(AnimationDef animationDef, bool bLoop)
        {
            // An x of exactly 0 keeps the current facing.
            if(m_movementDirection.x > 0)
            {
                skeletonAnimation.skeleton.FlipX = false;
            }
            else if(m_movementDirection.x < 0)
            {
                skeletonAnimation.skeleton.FlipX = true;
            }

            // Abs on x folds left-facing directions onto the right half, because facing is handled
            // by FlipX; down maps to 0, horizontal to 0.5 and up to 1.
            float rotation = (Mathf.Atan2(m_movementDirection.y, Mathf.Abs(m_movementDirection.x)) * Mathf.Rad2Deg + 90) / 180f;
            string suffix = "_1";

            // Worked cases: (1,-1) gives -45 degrees, so (−45+90)/180 = 0.25 and "_0"; (1,1) gives
            // 0.75 and "_2"; a zero vector gives atan2(0,0) = 0, so 0.5 and "_1".
            if (rotation <= 0.25f)
            {
                suffix = "_0";
            }
            else if (rotation > 0.25f && rotation < 0.75f)
            {
                suffix = "_1";
            }
            else if (rotation >= 0.75f)
            {
                suffix = "_2";
            }

            return skeletonAnimation.state.SetAnimation( animationDef.trackIndex, animationDef.name + suffix, bLoop );
        }

        public IPromise<bool> PlayAnimationWithEvent(string animationName, System.Action<string> fnCallback, bool bLoop = false, float timeScale = 1)
        {
            Promise2<bool>   promise = new Promise2<bool>();
            Spine.TrackEntry trackEntry = PlayAnimation(animationName, bLoop, timeScale);

            if(trackEntry != null)
            {
                // Each Spine event on this entry is passed to the callback by event name; this
                // handler stays attached for the entry's life.
                trackEntry.Event                    += (Spine.TrackEntry trackEntry_, Spine.SpineEventArgs evt)    =>
                                                        {
                                                            if(fnCallback != null)
                                                                fnCallback(evt.Data.Name);
                                                        };
                // Looping entries get no completion handler, so their promise only settles, with
                // false, on interruption.
                if(!bLoop)
                {
                    Spine.AnimationState.TrackEntryHandler onComplete = null;
                    onComplete                      = (Spine.TrackEntry trackEntry_)                       =>
                                                        {
                                                            if(promise.CurState != PromiseState.Resolved )
                                                                promise.Resolve(true);
                                                            // Unsubscribes itself after the first completion, so
                                                            // later loops cannot call it again.
                                                            trackEntry.Complete -= onComplete;
                                                        };
                    trackEntry.Complete             += onComplete;
                }
                // Resolves false only if completion has not already resolved the promise, then
                // detaches.
                Spine.AnimationState.TrackEntryHandler onInterrupt = null;
                onInterrupt                     = (Spine.TrackEntry trackEntry_)                         =>
                                                    {
                                                        if(promise.CurState != PromiseState.Resolved )
                                                            promise.Resolve(false);
                                                        trackEntry.Interrupt -= onInterrupt;
                                                    };
                trackEntry.Interrupt            += onInterrupt;
            }
            else
            {
                // Unknown name: rejected right away and no handlers are attached.
                promise.Reject(new AnimationException(animationName));
            }

            return promise;
        }

        public void SetMovementDirection(Vector2 direction)
        {
            m_movementDirection = direction;
        }

        public virtual void Rotate(Vector2 direction)
        {
            // Same mapping as PlayDirectionAnimation: (0,-1) gives 0, (1,0) gives 0.5 and (0,1)
            // gives 1, and a left-pointing direction gives the same value as its mirror on the
            // right.
            float rotation = Mathf.Atan2(direction.y, Mathf.Abs(direction.x)) * Mathf.Rad2Deg; 
            rotation += 90;
            m_angle = rotation / 180f;
            // Storing the base angle here lets a running shake recover toward the newest aim.
            m_angleBeforeShake = m_angle;

            // While shaking, the tween setters own track 1, so only the stored angles change here.
            if( !isShaking )
            {
                TrackEntry track = skeletonAnimation.state.GetCurrent(1);
                if (track != null)
                {
                    track.TrackTime = m_angle;
                }
            }
        }

        public void Shake(float angle, float duration)
        { 
            // Angles at or below zero are ignored, so a shake can only push the aim upward.
            if ( angle <= float.Epsilon )
                return;

            // Killing a running recovery lets this shake start from wherever the last one left
            // m_angle.
            DOTween.Kill("weapon_shake_recovery");
            isShaking = true;

            DOSetter<float> getterSetter = delegate(float pNewValue) 
            {
                                                m_angle = pNewValue;
                                                TrackEntry track = skeletonAnimation.state.GetCurrent(1);
                                                if (track != null)
                                                {
                                                    track.TrackTime = m_angle;
                                                }
                                            };

            // A zero-time update applies the current animation state to the skeleton before the
            // tween starts.
            skeletonAnimation.Update(0);
            // For a duration of 1 this gives in 0.1 and up 0.05, leaving 0.85 for recovery; for
            // 0.3 it gives 0.06, 0.03 and 0.21. Recovery always gets at least 70 percent of a
            // positive duration.
            float in_time = Mathf.Min(0.1f, duration * 0.2f);
            float up_time = Mathf.Min(0.05f, duration * 0.1f);

            // Degrees become angle units by dividing by 180, so an 18 degree shake adds 0.1 to
            // m_angle.
            var rotate_in = DOTween.To(()   =>   m_angle,
                                        getterSetter, 
                                        m_angle + angle / 180.0f, 
                                        in_time).SetEase(Ease.OutExpo);

            // Order: wait up_time, kick the aim over in_time, then hand the remaining time to
            // ShakeRecovery.
            Sequence seq = DOTween.Sequence();
            seq.PrependInterval(up_time);
            seq.Append(rotate_in);
            seq.AppendCallback( () => ShakeRecovery(duration - in_time - up_time) );
            seq.SetId("weapon_shake");
        }

        public void StopShake()
        {
            // Both ids are killed, so neither the kick nor the recovery can write track 1 after
            // this.
            DOTween.Kill("weapon_shake");
            DOTween.Kill("weapon_shake_recovery");

            // Puts track 1 back at the unshaken aim; the update and late update apply and render
            // that pose in this frame.
            TrackEntry track = skeletonAnimation.state.GetCurrent(1);
            if (track != null)
            {
                track.TrackTime = m_angleBeforeShake;
                skeletonAnimation.Update(0);
                skeletonAnimation.LateUpdate();
            }
            
            isShaking = false;
        }

        void ShakeRecovery(float duration)
        {
            isShaking = true;
            DOSetter<float> getterSetter = delegate(float pNewValue) 
                                            { 
                                                m_angle = pNewValue;
                                                TrackEntry track = skeletonAnimation.state.GetCurrent(1);
                                                if (track != null)
                                                {
                                                    track.TrackTime = m_angle;
                                                }
                                            };

            skeletonAnimation.Update(0);
            // Eases from wherever the kick left m_angle back to the base aim that Rotate keeps
            // current; isShaking clears only when this finishes.
            var recovery = DOTween.To(()   =>   m_angle,
                                        getterSetter, 
                                        m_angleBeforeShake, 
                                        duration).SetEase(Ease.OutExpo);

            recovery.onComplete += ()       =>  isShaking = false;

            recovery.SetId("weapon_shake_recovery");
        }

        public void Recoil(float distance, float duration)
        { 
            if(RecoilNode == false)
                return;

            // Distances at or below zero are ignored.
            if (distance <= float.Epsilon)
                return;

            // Killing a running recovery means a new recoil starts from the node's current,
            // possibly displaced, position, so quick shots push it further back.
            DOTween.Kill("weapon_recoil_recovery");
            isRecoiling = true;

            float in_time = Mathf.Min(0.1f, duration * 0.2f);
            float up_time = Mathf.Min(0.05f, duration * 0.1f);

            // Turns the node's own local -X axis into the parent's local space, so the node moves
            // back along its own facing whatever its rotation, by distance units of the parent's
            // space.
            Vector3 worldDirection = RecoilNode.localToWorldMatrix.MultiplyVector(Vector2.left);
            Vector3 localDirection = RecoilNode.parent.worldToLocalMatrix.MultiplyVector(worldDirection).normalized;

            var startPos = RecoilNode.localPosition;
            var nextPos = startPos + localDirection * distance;

            // Same timing split as Shake: wait up_time, move over in_time, then RecoilRecovery
            // gets the rest.
            var recoil = RecoilNode.DOLocalMove(nextPos, in_time).SetEase(Ease.OutExpo);

            Sequence seq = DOTween.Sequence();
            seq.PrependInterval(up_time);
            seq.Append(recoil);
            seq.AppendCallback(() => RecoilRecovery(duration - in_time - up_time));
            seq.SetId("weapon_recoil");
        }

        public void StopRecoil()
        {
            if(RecoilNode == false)
                return;

            DOTween.Kill("weapon_recoil");
            DOTween.Kill("weapon_recoil_recovery");
            // Snaps back instantly instead of easing.
            RecoilNode.localPosition = m_recoilOriginalPosition;
            isRecoiling = false;
        }

        void RecoilRecovery(float duration)
        {
            isRecoiling = true;
            // Always returns to the position captured in Awake, not to where the current recoil
            // started.
            var recovery = RecoilNode.DOLocalMove(m_recoilOriginalPosition, duration).SetEase(Ease.OutExpo);

            recovery.onComplete += ()       =>  isRecoiling = false;

            recovery.SetId("weapon_recoil_recovery");
        }

        public virtual bool Flip(Vector2 direction)
        {
            bool bBeforeFlip = skeletonAnimation.skeleton.FlipX;
            // The ±0.1 dead zone keeps a near-vertical direction from flipping the facing back and
            // forth.
            if( direction.x > 0.1f )
            {
                skeletonAnimation.skeleton.FlipX = false;
            }
            else if( direction.x < -0.1f )
            {
                skeletonAnimation.skeleton.FlipX = true;
            }

            // 뒤집음.
            return bBeforeFlip != skeletonAnimation.skeleton.FlipX;
        }

        public bool GetFlip()
        {
            return skeletonAnimation.skeleton.FlipX;
        }

        public void ChangeAttachedHand(HandSide handType)
        {
            // The hand is stored even when the current animation is not a sword one, so the next
            // PlayAnimation uses it.
            if(handType == m_currentAttachedHand)
                return;

            m_currentAttachedHand = handType;

            // Looks up the logical animation now on track 0, with any "-0", "-1" or "-2" suffix
            // stripped.
            AnimationDef currentMainAnimation = GetCurrentAnimationDef(0);

            if( currentMainAnimation != null)
            {
                if( currentMainAnimation.isSword == false )
                    return;

                TrackEntry trackEntry = skeletonAnimation.state.GetCurrent(0);

                if(m_currentAttachedHand == HandSide.Left)
                {
                    // Swaps to the "-2" variant at the same track time and loop setting, so the
                    // motion continues without a jump, and drops the track 1 overlay that the
                    // sword variant does not use.
                    skeletonAnimation.state.SetAnimation( currentMainAnimation.trackIndex, currentMainAnimation.name + SWORD_IDENTIFIER, trackEntry.Loop).TrackTime = trackEntry.TrackTime;
                    skeletonAnimation.state.ClearTrack(MIXED_TRACK);
                }
                else if(currentMainAnimation.isMixed)
                {
                    trackEntry = PlayMixedAnimation(currentMainAnimation, m_angle, trackEntry.Loop);
                }
            }
        }

        string GetMixedAnimationName(string animationName, int number)
        {
            // Resets the shared buffer; for ("attack", 1) the result is "attack-1".
            m_sb.Length = 0;
            m_sb.Append(animationName);
            m_sb.Append("-");
            m_sb.Append(number);

            return m_sb.ToString();
        }

        public TrackEntry GetCurrentTrack(int trackIndex)
        {
            return skeletonAnimation.state.GetCurrent(trackIndex);
        }

        AnimationDef GetCurrentAnimationDef(int trackIndex)
        {
            TrackEntry trackEntry = skeletonAnimation.state.GetCurrent(trackIndex);

            if( trackEntry == null )
                return null;

            var currentAnimationName = trackEntry.Animation.Name;
            // Strips from the first '-' only; a direction variant such as "walk_1" keeps its
            // suffix, finds no entry and gives null.
            var end = currentAnimationName.IndexOf('-');

            if(end != -1)
            {
                currentAnimationName = currentAnimationName.Substring(0, end);
            }

            return GetAnimationDef(currentAnimationName);
        }

        AnimationDef GetAnimationDef(string animationName)
        {
            AnimationDef animationDef = null;
            animationDefs.TryGetValue(animationName, out animationDef);

            return animationDef;
        }

        public void ChangeColor(float fDuration, Color color)
        {
            // Unity cannot start a coroutine on an inactive object, so the flash is skipped then.
            if( gameObject.activeInHierarchy == false )
                return;
            
            StartCoroutine( _ChangeColor( fDuration, color ) );
        }

        IEnumerator _ChangeColor(float fDuration, Color color)
        {
            // Setting _Switch to 1 with the colour in _Pure turns the flash on for this renderer
            // only, leaving the shared material untouched.
            m_materialHandler.SetFloat(m_shaderSwitch, 1.0f);
            m_materialHandler.SetColor(m_shaderPure, color);
            m_renderer.SetPropertyBlock( m_materialHandler );

            // After the wait only _Switch is reset; the colour stays in the block for the next
            // flash.
            yield return new WaitForSeconds(fDuration);
            m_materialHandler.SetFloat(m_shaderSwitch, 0.0f);
            m_renderer.SetPropertyBlock( m_materialHandler );
        }

        public void ResetColor()
        {
            // Turns off a flash without stopping any running _ChangeColor coroutine; the renderer
            // check allows calls before Awake has cached it.
            m_materialHandler.SetFloat(m_shaderSwitch, 0);
            if (m_renderer != null) {
                m_renderer.SetPropertyBlock( m_materialHandler );
            }
        }

        public void SetTint(Color in_color)
        {
            // Tints the whole skeleton through Spine's skeleton colour, separately from the shader
            // flash.
            skeletonAnimation.Skeleton.SetColor(in_color);
        }

        public Color GetTint()
        {
            return skeletonAnimation.Skeleton.GetColor();
        }

        public struct AnimationInfo
        {
            public string                   name2;
            public float                    duration;
            public Spine.SpineEventArgs[]   events;
        }

        /// <summary>
        /// Tries the exact name, then the "_0" and "-0" variants, so a logical name from
        /// ReloadAnimationDef resolves to its first direction or mixed clip.
        /// </summary>
        public AnimationInfo GetAnimationInfo(string animationName)
        {
            AnimationInfo sai = new AnimationInfo();

            var animation = skeletonAnimation.Skeleton.Data.FindAnimation(animationName);
            if (animation == null)
            {
                animation = skeletonAnimation.Skeleton.Data.FindAnimation(animationName + "_0");
                if (animation == null)
                {
                    animation = skeletonAnimation.Skeleton.Data.FindAnimation(animationName + "-0");
                    if (animation == null)
                    {
                        // No match returns the default struct: null name2, zero duration and null
                        // events.
                        return sai;
                    }
                }
            }

            // Holds the requested name, not the variant name that was found.
            sai.name2 = animationName;
            sai.duration = animation.Duration;
            // Only the first event timeline is read; events stay null when the clip has none.
            var eventTimeLine = animation.Timelines.Find(x => x is EventTimeline) as EventTimeline;
            if (eventTimeLine != null)
            {
                sai.events = eventTimeLine.Events;
            }
            return sai;
        }
    }
}
