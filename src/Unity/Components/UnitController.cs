/*
 * Drives the on-screen model of one game unit. It subscribes to the unit's module and unit events
 * and turns each event into animation jobs or callback jobs, which play one at a time from a FIFO
 * queue. Each frame the manager calls ControllerUpdate with a visibility flag. That call advances
 * the head job, starts the next job when one reports Done, counts down idle variations when the
 * queue is empty, and refreshes the busy flag and the HUD. Most model-side changes (colour,
 * position, hide state, scrolling messages) are deferred through AddCodeJob, so they appear only
 * after the animations queued before them have played. Init must run before Start, because Start
 * reads the manager and the visual unit that Init sets.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Unity.ScriptableObjects;
using GalsaNia.BW.Game.Unity.Units;
using System;
using UnityEngine;
using UnitEventArgs = GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Unity.Components
{
    /// <summary>
    /// Represents a unit displaying component.
    /// </summary>
    public class UnitController : MonoBehaviour
    {
        public VisualUnit VisualUnit { get; set; }
        public UnitManagerComponent Manager { get; set; }
        /// <summary>
        /// Pending jobs in play order. The job that is running stays at the head (it is peeked, not
        /// dequeued) until it reports Done, so Count &gt; 0 also means "animation in progress".
        /// </summary>
        private readonly Queue<AnimationJob> _animationJobs = new Queue<AnimationJob>();
        private Unit _unit;
        private VisualisationModule _visualisation;
        /// <summary>
        /// Head of _animationJobs once it has been started; null while the queue is idle or before
        /// the first job starts.
        /// </summary>
        private AnimationJob _currentAnimationJob;
        /// <summary>
        /// Controller of the last unit this one interacted with, looked up in OnInteractWithUnit.
        /// </summary>
        private UnitController _targetUnit;
        /// <summary>
        /// Seconds left until the next idle animation variation; counted down only while no jobs
        /// are queued.
        /// </summary>
        private float _idleTimer;
        private float _scale = 1f;
        /// <summary>
        /// Messages waiting to be handed to the HUD. They are released one per finished job or idle
        /// frame, or all at once by PopAllBattleMessages, so text lines up with the animation that
        /// caused it.
        /// </summary>
        private Queue<BattleMessage> _battleMessages = new Queue<BattleMessage>();
        /// <summary>
        /// Damage effect component found among the direct children in Start; it stays null if no
        /// child carries the DamageEffect tag, and every use checks for that.
        /// </summary>
        private DamageSmoke DmgSmokeScript;

        /// <returns>
        /// The unit of this controller.
        /// </returns>
        public Unit GetUnit()
        {
            return _unit;
        }

        /// <returns>
        /// The child GameObject of this unit with the tag Unit; null if not found.
        /// </returns>
        public GameObject GetUnitGameObject()
        {
            // Only direct children are searched and the first one tagged Unit wins; deeper
            // descendants are not checked (GetTaggedChild does a full-depth search).
            foreach (Transform child in gameObject.transform)
            {
                if (child.gameObject.CompareTag("Unit"))
                {
                    return child.gameObject;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Asks the manager about the current unit, so it needs Manager to be set; the second
        /// argument is passed as false here and in OnInteractWithUnit.
        /// </summary>
        public bool IsVisible => Manager.IsVisible(_unit, false);

        private bool _selected;
        /// <summary>
        ///   True if the unit of this controller is selected.
        /// </summary>
        internal void SetSelected(bool selected)
        {
            _selected = selected;
        }
        
        private bool _hovered;
        private Unit _hoveredUnit;
        /// <summary>
        ///   True if the unit of this controller is hovered.
        /// </summary>
        public void SetHovered(bool hovered)
        {
            // Hovering on records this unit as the hovered one, but hovering off leaves
            // _hoveredUnit unchanged until SetHoveredUnit replaces it.
            _hovered = hovered;
            if (hovered)
                _hoveredUnit = _unit;
        }

        /// <summary>
        ///   Sets the unit that is currently hovered.
        /// </summary>
        internal void SetHoveredUnit(Unit hoveredUnit)
        {
            _hoveredUnit = hoveredUnit;
        }

        /// <summary>
        /// True while the Unit child object is enabled and jobs may run; toggled by
        /// UpdateActiveState.
        /// </summary>
        private bool _active;
        private bool _highlighted;
        /// <summary>
        ///   True if another unit is highlighted.
        /// </summary>
        public void SetHighlighted(bool highlighted)
        {
            _highlighted = highlighted;
        }

        /// <summary>
        ///   Currently awaiting attack result.
        /// </summary>
        private AttackResult _attackResult;

        /// <summary>
        /// Upper bound on alpha applied in SetUnitTransparency: 0.5 while the unit is hidden, 1
        /// otherwise, so a hidden unit can never be drawn fully opaque.
        /// </summary>
        private float _maxTransparency;

        /// <summary>
        /// Static, so one toggle affects every controller; IsFastForward combines it with the value
        /// forced by the SkipAnimation setting.
        /// </summary>
        public static bool FastForwardEnabled = false;
        private static bool FastForwardForced = false;
        private bool _isAnActionPossible;
        /// <summary>
        /// Set once Destroy has queued its teardown job; from then on AddJob rejects new jobs so
        /// nothing runs after the object is gone.
        /// </summary>
        private bool _isDead;
        /// <summary>
        /// Set in Start; ControllerUpdate does nothing until then, so jobs added right after Init
        /// wait in the queue.
        /// </summary>
        private bool _isStarted;

        private bool IsFastForward() { return FastForwardEnabled || FastForwardForced; }

        public static void InitSettings(SettingsManager settings)
        {
            // Reads the SkipAnimation setting from the Game group (default false) into the shared
            // static flag, then keeps it current through the Changed event, so a settings change
            // takes effect for all controllers without a restart.
            var boolRef = settings.InitBool("SkipAnimation", "Game", false);
            FastForwardForced = boolRef.Value;
            boolRef.Changed += (sender, e) =>
            {
                FastForwardForced = e.NewValue;
            };
        }

        /// <summary>
        /// Called when an instance is instantiated. Initializes the instance
        /// asynchronously. The instance does not appear on screen immediately.
        /// </summary>
        /// <param name="vu">
        /// The visual representation of the unit.
        /// </param>
        /// <param name="unit">
        /// The unit to represent.
        /// </param>
        public void Init(UnitManagerComponent unitManagerComponent, VisualUnit vu, Unit unit, float UnitScale)
        {
            // Manager and VisualUnit are assigned first because the colour and position updates
            // below read them, and setUnit must run before those two because they read _unit.
            Manager = unitManagerComponent;
            VisualUnit = vu;
            setUnit(unit);
            _scale = UnitScale;
            // The same factor is applied on all three axes, so the model keeps its proportions;
            // for example, UnitScale 0.8 gives localScale (0.8, 0.8, 0.8).
            transform.localScale = new Vector3(_scale, _scale, _scale);

            UpdateUnitColor();
            UpdatePosition();
        }

        /// <summary>
        /// Adds an animation to this unit.
        /// </summary>
        /// <param name="job">The animation that should play for this unit.</param>
        public void AddJob(AnimationJob job)
        {
            // After Destroy, jobs are dropped with only a log entry, because the object is about
            // to be destroyed.
            if (_isDead)
            {
                Logger.Log("Destroy queued. Can't accept any more jobs!", LogLevel.Log);
                return;
            }
			
            // A callback job that arrives while the queue is empty runs at once. Nothing is
            // waiting ahead of it, so order is preserved and no frame is lost. Any other job, or a
            // callback behind pending jobs, is queued and marks the unit busy with the manager.
            if (_animationJobs.Count == 0 && job is CallbackAnimationJob)
            {
                Logger.Log(job + " instaplayed!", LogLevel.Log);
                job.InstaPlay();
            }
            else
            {
                _animationJobs.Enqueue(job);
                Manager.SetUnitBusy(this, true);
            }
        }

        public void Destroy()
        {
            Logger.Log(_unit + " queued DESTROY!", LogLevel.Log);
            // Teardown goes through the queue so all animations already pending finish first. It
            // clears the busy and dynamic flags, reports completion, detaches from the unit's
            // events and destroys the GameObject. If the queue is empty it runs immediately
            // through the insta-play path in AddJob.
            AddCodeJob(delegate
			{
                Manager.SetUnitBusy(this, false);
                Manager.SetUnitDynamic(this, false);
                Manager.DestructionComplete(this);
                setUnit(null);
                Manager = null;
                Destroy(gameObject);
            });
            // Set only after AddCodeJob. Setting it first would make AddJob reject the teardown
            // job itself.
            _isDead = true;
        }
        

        private void Start()
        {
            _isStarted = true;
            _maxTransparency = 1f;
            _active = true;
            UpdateActiveState(IsVisible);
            ResetIdleTimer();
            // Every direct child tagged DamageEffect is checked, so if several exist the last one
            // found supplies DmgSmokeScript.
            foreach (Transform child in transform)
            {
                if (child.gameObject.CompareTag("DamageEffect"))
                {
                    DmgSmokeScript = child.GetComponent<DamageSmoke>();
                }
            }

            // Jobs queued between Init and Start are flushed here from the front while they allow
            // insta-play; the first one that does not stays at the head and is played normally by
            // ControllerUpdate.
            if (_animationJobs.Count > 0)
            {
                while (_animationJobs.Count > 0 && _animationJobs.Peek().CanInstaPlay)
                {
                    _animationJobs.Dequeue().InstaPlay();
                }
            }
        }

        public void ControllerUpdate(bool visible)
        {
            // Nothing runs before Start or after setUnit(null) in the destroy job; this also keeps
            // the busy flag and the HUD untouched in those states.
            if (_unit == null || !_isStarted) return;
            UpdateActiveState(visible);
            if (_active)
            {
                if (_animationJobs.Count > 0)
                {
                    // A job is started lazily on the first frame it is at the head, so jobs queued
                    // while inactive are not started until the controller becomes active.
                    if (_currentAnimationJob == null)
                    {
                        _currentAnimationJob = _animationJobs.Peek();
                        _currentAnimationJob.Start(this);
                    }
                    _currentAnimationJob.Update();

                    // Finished jobs are chained in the same frame. Each new head job is started
                    // and its Done flag is checked right away, so jobs that complete on Start (for
                    // example callback jobs) do not cost a frame each. A new head job gets its
                    // first Update on the next frame. Each finished job releases one battle
                    // message.
                    while (_currentAnimationJob != null && _currentAnimationJob.Done)
                    {
                        PopBattleMessage();
                        _animationJobs.Dequeue();
                        if (_animationJobs.Count > 0)
                        {
                            _currentAnimationJob = _animationJobs.Peek();
                            _currentAnimationJob.Start(this);
                            continue;
                        }

                        // The queue has drained: the idle countdown restarts from a fresh random
                        // delay so an idle animation does not fire right after movement or combat.
                        ResetIdleTimer();
                        _currentAnimationJob = null;
                    }
                }
                else
                {
                    // Idle frames count down the timer and also release one buffered message per
                    // frame.
                    _idleTimer -= Time.deltaTime;
                    if (_idleTimer <= 0f)
                    {
                        StartIdleVariation();
                    }
                    PopBattleMessage();
                }
            }
            
            if (_unit != null)
            {
                // Busy exactly while jobs remain, including the running job at the head.
                Manager.SetUnitBusy(this, _animationJobs.Count > 0);
                UpdateHud();
            }
        }

        /// <summary>
        /// Keeps the Unit child enabled while the unit is visible or still has jobs to play, and
        /// disables it only when neither holds. A hidden unit therefore still finishes its queued
        /// animations before it disappears.
        /// </summary>
        private void UpdateActiveState(bool visible)
        {
            var animationJobsLeft = _animationJobs.Count > 0;
            if (!_active)
            {
                if (visible || animationJobsLeft)
                {
                    // Reset animation (fix for overwritten animations on switch)
                    _active = true;
                    GameObject unitChildGameObject = GetUnitGameObject();
                    
                    if (unitChildGameObject == null)
                    {
                        Logger.Log(_unit + " has no child with Tag 'Unit'", LogLevel.Log);
                    }

                    // While the child is inactive, toggling the Animation component off and on
                    // resets its state, so the clip left over from before the switch does not
                    // carry on when the model is shown again.
                    if (!unitChildGameObject.activeInHierarchy)
                    {
                        Animation anim = unitChildGameObject.animation;
                        if (anim != null)
                        {
                            anim.enabled = false;
                            anim.enabled = true;
                        }
                    }
                    
                    unitChildGameObject.SetActive(true);
                }
            }
            else
            {
                // Deactivation needs all three conditions; as long as any job is queued the model
                // stays shown even if the unit is no longer visible.
                if (_active && !visible && !animationJobsLeft)
                {
                    _active = false;
                    GameObject unitChildGameObject = GetUnitGameObject();
                    
                    unitChildGameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Called every frame to update this instance.
        /// </summary>
        private void LateUpdate()
        {
            // Forwards LateUpdate to the running job, so a job can correct transforms after
            // Unity's animation step in the same frame.
            if (_currentAnimationJob != null)
                _currentAnimationJob.LateUpdate();
        }

        /// <summary>
        /// Resets the idle timer to a random time within [IdleAnimationCooloff, IdleAnimationCooloff + IdleAnimationVariance].
        /// </summary>
        private void ResetIdleTimer()
        {
            // Random.value lies in [0, 1], so with IdleAnimationCooloff 5 and
            // IdleAnimationVariance 3, a roll of 0.4 gives 5 + 3 × 0.4 = 6.2 seconds.
            _idleTimer = VisualUnit.IdleAnimationCooloff + (VisualUnit.IdleAnimationVariance * UnityEngine.Random.value);
        }

        /// <summary>
        ///  Gets the spatial position of a position within the grid.
        /// </summary>
        /// <param name="pos">
        ///   The position.
        /// </param>
        /// <returns>
        ///   A 3D position corresponding to the position.
        /// </returns>
        private Vector3 GetScenePositionOfField(Hex pos)
        {
            // The manager takes an array of fields and an index; a single-element array at index 0
            // asks for the position of just this field.
            return Manager.GetScenePositionOfField(new Hex[] { pos }, 0);
        }

        /// <summary>
        ///  Gets the normal of a position within the grid.
        /// </summary>
        /// <param name="pos">
        ///   The position.
        /// </param>
        /// <returns>
        ///   The normal corresponding to the position.
        /// </returns>
        private Vector3 GetSceneNormalOfField(Hex pos)
        {
            return Manager.GetSceneNormalOfField(pos);
        }

        /// <summary>
        /// Defers the colour refresh and the unit's order-visualized notification until every job
        /// queued before this call has played, so the model side learns the order is shown only
        /// once its animation is over. A null argument skips the notification but still refreshes
        /// the colour.
        /// </summary>
        private void QueueOrderVisualized(UnitEventArgs.UnitOrderVisualisationEventArgs orderEventArgs)
        {
            AddCodeJob(() =>
            {
                UpdateUnitColor();
                if (orderEventArgs != null)
                {
                    _unit.OnOrderVisualized(orderEventArgs);
                }
            });
        }

        #region Hud
        private void UpdateHud()
        {
            var hud = GetComponent<UnitHUD>();
            if (hud != null) 
            {
                if (_unit != null && _active) 
                {
                    // Action buttons follow the mouse only for a selected unit that reported,
                    // through ActionPossible, that it has an action left.
                    hud.ActionsFollowMouse = _selected && _isAnActionPossible;
                    // Shown only on the unit's turn. Because && binds tighter than ||, this is
                    // true when: another unit is highlighted; this unit is the hovered one; a unit
                    // is hovered and either this one is hovered or that unit is not in this unit's
                    // team; or nothing is hovered and this unit is selected.
                    hud.ShowActions = _unit.IsOnTurn && (_highlighted || _unit == _hoveredUnit || (_hoveredUnit != null && (_hovered || !_hoveredUnit.IsMyTeam(_unit))) || _hoveredUnit == null && _selected);
                    hud.PreviewAttackResult(_attackResult);
                    // The HUD appears for selection, hover, highlight or a pending attack preview,
                    // but stays hidden while any animation job is queued so it does not cover
                    // running animations.
                    hud.SetVisible((_selected || _hovered || _highlighted || _attackResult!=null) && _animationJobs.Count==0);
                }
                else 
                {
                    hud.SetVisible(false);
                }
            }
        }
        #endregion

        #region Callbacks & Updates

        private void QueueUpdatePosition()
        {
            AddCodeJob(() =>
			{
                UpdatePosition();
            });
        }

        private void UpdatePosition()
        {
            Logger.Log("Unit " + _unit + " updates position!", LogLevel.Log);
            Hex fieldPos = _unit.Placement.Position;
            transform.position = GetScenePositionOfField(fieldPos);
            // The integer direction is multiplied by 180 and then divided by 3f, giving 60° per
            // step around the vertical axis; for example, direction 2 gives 360 / 3 = 120°.
            transform.rotation = Quaternion.AngleAxis((int)_unit.Placement.Direction * 180 / 3f, Vector3.up);
        }

        public void UpdateUnitColor()
        {
            // A unit is darkened when it has active abilities, is on its turn and is not currently
            // active, which marks it in the team colour as not yet acted.
            var shouldShadow = _unit.HasActiveAbilities() && _unit.IsOnTurn && !_unit.IsActive();
            var color = Manager.GetUnitColor(_unit.Team);
            if (shouldShadow)
            {
                // Only RGB is halved and alpha is kept; for example, (1, 0.4, 0, 1) becomes (0.5,
                // 0.2, 0, 1).
                color.r = color.r * 0.5f;
                color.g = color.g * 0.5f;
                color.b = color.b * 0.5f;
            }
            SetUnitColor(color);
        }

        /// <summary>
        /// Sets the alpha cap first and then applies that alpha. Hidden gives 0.5 and the
        /// transparent shader; not hidden gives 1, which swaps renderers back to the default
        /// shader.
        /// </summary>
        private void setHideState(bool state)
        {
            if (state)
            {
                _maxTransparency = 0.5f;
                SetUnitTransparency(0.5f, Shader.Find("BW/Vehicle/Default"), Shader.Find("BW/Vehicle/Transparent"));
            }
            else
            {
                _maxTransparency = 1f;
                SetUnitTransparency(1.0f, Shader.Find("BW/Vehicle/Default"), Shader.Find("BW/Vehicle/Transparent"));
            }
        }

        private void AddScrollingMessage(BattleMessage message)
        {
            _battleMessages.Enqueue(message);
        }

        public void PopAllBattleMessages()
        {
            while (_battleMessages.Count > 0)
            {
                PopBattleMessage();
            }
        }

        /// <summary>
        /// The message is removed from the buffer even when the controller is inactive or has no
        /// HUD; in that case it is dropped rather than kept for later.
        /// </summary>
        public void PopBattleMessage()
        {
            if (_battleMessages.Count <= 0 || _unit == null) return;
            var message = _battleMessages.Dequeue();
            var hud = GetComponent<UnitHUD>();
            if (_active && hud != null)
            {
                hud.AddScrollingMessage(message);
            }
        }

        private void AddScrollingMessage(string localizedMessage, Color color)
        {
            // The message is anchored at the unit's field at the time the message is created, not
            // when it is finally shown.
            Vector3 scenePosition = GetScenePositionOfField(_unit.Placement.Position);
            AddScrollingMessage(new BattleMessage(localizedMessage, color, scenePosition));
        }
        
        private void AddScrollingMessage(string localizedMessage)
        {
            AddScrollingMessage(localizedMessage, Color.white);
        }
        
        private void StartIdleVariation()
        {
            GameObject child = GetUnitGameObject();
            if (child == null || child.animation == null) return;
            Animation anim = child.animation;
            AnimationState state = anim[child.animation.gameObject.name + "@idle"];
            if (state != null)
            {
                anim.Play(anim.gameObject.name + "@idle", PlayMode.StopAll);
                ResetIdleTimer();
                // The clip length is added so the next variation waits for this one to end; for
                // example, a 6.2 s roll with a 2 s clip gives 8.2 s.
                _idleTimer += state.length;
            }
        }
        #endregion
        
        #region Utils
        private string Translate(string token)
        {
            return GameApplication.Instance.I18n.Translate(token);
        }
        
        /// <summary>
        /// The effect has three levels: at or below 0.2 gives level 2, at or below 0.5 gives level
        /// 1, and anything higher gives 0. For example, 0.35 gives level 1 and exactly 0.2 gives
        /// level 2.
        /// </summary>
        private void updateSmoke(float health)
        {
            if (DmgSmokeScript != null) 
            {
                if (health <= 0.2f) 
                {
                    DmgSmokeScript.setSmoke(2);
                    return;
                }
                if (health <= 0.5f) 
                {
                    DmgSmokeScript.setSmoke(1);
                    return;
                }
                DmgSmokeScript.setSmoke(0);
            }
        }
        #endregion
        
        /// <summary>
        /// Wraps a delegate in a callback job with an empty name; through AddJob it runs at once if
        /// the queue is empty, or after the jobs already pending.
        /// </summary>
        public void AddCodeJob(CallbackAnimationJob.AnimationCallback del)
        {
            AddJob(new CallbackAnimationJob(del, ""));
        }

        private void Sync(UnitController tgtUnitController) 
        {
            Logger.Log(_unit + " syncs with " + tgtUnitController.GetUnit(), LogLevel.Log);
            // The same SyncJob instance goes into both controllers' queues, so each side pauses at
            // that point until the other reaches it; attacker and target animations line up this
            // way.
            var syncJob = new SyncJob(this, tgtUnitController);
            AddJob(syncJob);
            tgtUnitController.AddJob(syncJob);
        }
        
        public void SetUnitTransparency(float alpha, Shader defaultShader, Shader transparentShader) 
        {
            // The value is clamped to _maxTransparency; for example, while hidden an alpha of 1
            // becomes 0.5 and the unit stays transparent. Any alpha below 1 switches to the
            // transparent shader.
            alpha = Mathf.Min(_maxTransparency, alpha);
            var transparent = alpha < 1f;
            if (transparent)
            {
                // The shader is swapped before _Transparency is set, because SetFloatRecursive
                // only touches renderers whose material already uses the transparent shader.
                ReplaceShaderRecursive(gameObject.transform, defaultShader, transparentShader);
                SetFloatRecursive(gameObject.transform, "_Transparency", alpha, transparentShader);
            }
            else
            {
                ReplaceShaderRecursive(gameObject.transform, transparentShader, defaultShader);
            }
        }
        
        public void SetUnitColor(Color color)
        {
            SetUnitColorRecursive(gameObject.transform, color);
        }
        
        /// <summary>
        /// Walks every descendant depth-first, but never the controller's own transform.
        /// Renderer.material gives each renderer its own material instance, so other units sharing
        /// the asset are not recoloured.
        /// </summary>
        private void SetUnitColorRecursive(Transform parent, Color color)
        {
            foreach (Transform child in parent)
            {
                if (child.renderer)
                {
                    child.renderer.material.SetColor("_UnitColor", color);
                }
                SetUnitColorRecursive(child, color);
            }
        }
        
        /// <summary>
        /// Matches renderers on sharedMaterial.shader and writes through material, giving each
        /// renderer its own instance. The property name written is always _Transparency.
        /// </summary>
        private void SetFloatRecursive(Transform parent, String property, float alpha, Shader shaderFilter) 
        {
            foreach (Transform child in parent)
            {
                if (child.renderer && child.renderer.sharedMaterial.shader == shaderFilter)
                {
                    child.renderer.material.SetFloat("_Transparency", alpha);
                }
                SetFloatRecursive(child, property, alpha, shaderFilter);
            }
        }

        /// <summary>
        /// Replaces the shader only on renderers currently using oldShader, so calling it twice
        /// with the same pair has no extra effect and other shaders are left alone.
        /// </summary>
        private void ReplaceShaderRecursive(Transform parent, Shader oldShader, Shader newShader) 
        {
            foreach (Transform child in parent)
            {
                if (child.renderer && child.renderer.sharedMaterial.shader == oldShader)
                {
                    child.renderer.material.shader = newShader;
                }
                ReplaceShaderRecursive(child, oldShader, newShader);
            }
        }
        
        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own subtree, and the
        /// first match in hierarchy order is returned, or null if none matches.
        /// </summary>
        private GameObject GetTaggedChild(Transform targetPrefab, string tag) 
        {
            var childs = targetPrefab.childCount;
            for (var i = 0; i < childs; i++) 
            {
                var child = targetPrefab.GetChild(i);
                if (child.CompareTag(tag)) 
                {
                    return child.gameObject;
                }
                var found = GetTaggedChild(child, tag);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        
        #region event handling
        /// <summary>
        /// Detaches from the old unit before attaching to the new one, so no handler fires for a
        /// unit this controller no longer shows. Passing null only detaches, which the destroy job
        /// relies on.
        /// </summary>
        private void setUnit(Unit unit)
        {
            if (_unit != null)
            {
                if (_visualisation != null)
                {
                    // Each unsubscription mirrors a subscription in the attach block below, using
                    // the same modules found again through FindFirst on the old unit.
                    _visualisation.VisualizeSpecialAnimation -= OnSpecialAnimation;
                    _visualisation.VisualizeHideStatus -= OnVisualizeHideStatus;
                    _visualisation.ActionFailed -= OnActionFailed;
                    _visualisation.MoveFailed -= OnMoveFailed;
                }
                var resources = _unit.Resources;
                if (resources != null)
                {
                    resources.ResourceChanged -= OnResourceChanged;
                }
                var interactModule = _unit.Modules.FindFirst<InteractModule>();
                if (interactModule != null)
                {
                    interactModule.InteractWithUnit -= OnInteractWithUnit;
                }
                var healthModule = _unit.Modules.FindFirst<HealthModule>();
                if (healthModule != null)
                {
                    healthModule.PreviewAttack -= OnPreviewAttack;
                    healthModule.DamageTaken -= OnDamageTaken;
                    healthModule.HealTaken -= OnHealTaken;
                }
                var actionModule = _unit.Modules.FindFirst<ActionModule>();
                if (actionModule != null)
                {
                    actionModule.ActionUsed -= OnActionUsed;
                    actionModule.ActionRefreshed -= OnActionRefreshed;
                    actionModule.SleepToggled -= OnSleepToggled;
                }
                var movementModule = _unit.Modules.FindFirst<MovementModule>();
                if (movementModule != null)
                {
                    movementModule.MoveUnit -= OnMoveUnit;
                }
                var level = _unit.Modules.FindFirst<ExperienceModule>();
                if (level != null)
                {
                    level.LevelUp -= OnLevelUp;
                }
                var mineLayerModule = _unit.Modules.FindFirst<MineLayerModule>();
                if (mineLayerModule != null)
                {
                    mineLayerModule.ExecutedLayMineOrder -= OnExecutedLayMineOrder;
                }
                var conquerableModule = _unit.Modules.FindFirst<ConquerableModule>();
                if (conquerableModule != null)
                {
                    conquerableModule.ChangedTeam -= OnChangedTeam;
                }

                _unit.UnHighlightAllActions -= OnUnhighlightAllActions;
                _unit.ActionPossible -= OnActionPossible;
                _unit.NoActionPossible -= OnNoActionPossible;
                _unit.AuraAdded -= OnAuraAdded;
                _unit.AuraRemoved -= OnAuraRemoved;
                
                _unit.Placement.PlacedOnMap -= OnUnitPlaced;
            }
            _unit = unit;
            // Messages buffered for the previous unit are discarded so they cannot appear over the
            // new one.
            _battleMessages.Clear();

            if (_unit != null)
            {
                _visualisation = _unit.Modules.FindFirst<VisualisationModule>();
                if (_visualisation != null)
                {
                    _visualisation.VisualizeSpecialAnimation += OnSpecialAnimation;
                    _visualisation.VisualizeHideStatus += OnVisualizeHideStatus;
                    _visualisation.ActionFailed += OnActionFailed;
                    _visualisation.MoveFailed += OnMoveFailed;
                }
                var resources = _unit.Resources;
                if (resources != null)
                {
                    resources.ResourceChanged += OnResourceChanged;
                }
                var interactModule = _unit.Modules.FindFirst<InteractModule>();
                if (interactModule != null)
                {
                    interactModule.InteractWithUnit += OnInteractWithUnit;
                }
                var actionModule = _unit.Modules.FindFirst<ActionModule>();
                if (actionModule != null)
                {
                    actionModule.ActionUsed += OnActionUsed;
                    actionModule.ActionRefreshed += OnActionRefreshed;
                    actionModule.SleepToggled += OnSleepToggled;
                }
                var healthModule = _unit.Modules.FindFirst<HealthModule>();
                if (healthModule != null)
                {
                    healthModule.PreviewAttack += OnPreviewAttack;
                    healthModule.DamageTaken += OnDamageTaken;
                    healthModule.HealTaken += OnHealTaken;
                }
                var movementModule = _unit.Modules.FindFirst<MovementModule>();
                if (movementModule != null)
                {
                    movementModule.MoveUnit += OnMoveUnit;
                }
                var modeModule = _unit.Modules.FindFirst<ModeModule>();
                if (modeModule != null)
                {
                    // Called with true as soon as the new unit is attached, so the unit's current
                    // mode is shown on the model from the start.
                    modeModule.VisualizeCurrentMode(true);
                }
                var level = _unit.Modules.FindFirst<ExperienceModule>();
                if (level != null)
                {
                    level.LevelUp += OnLevelUp;
                }
                var mineLayerModule = _unit.Modules.FindFirst<MineLayerModule>();
                if (mineLayerModule != null)
                {
                    mineLayerModule.ExecutedLayMineOrder += OnExecutedLayMineOrder;
                }
                var conquerableModule = _unit.Modules.FindFirst<ConquerableModule>();
                if (conquerableModule != null)
                {
                    conquerableModule.ChangedTeam += OnChangedTeam;
                }
                
                _unit.UnHighlightAllActions += OnUnhighlightAllActions;
                _unit.ActionPossible += OnActionPossible;
                _unit.NoActionPossible += OnNoActionPossible;
                _unit.AuraAdded += OnAuraAdded;
                _unit.AuraRemoved += OnAuraRemoved;
                _unit.Placement.PlacedOnMap += OnUnitPlaced;

                // Applies the unit's current hidden state at once; the shader and alpha cap are
                // set before the first frame.
                setHideState(unit.IsHidden);
            }
        }

        private void OnAuraAdded(object sender, UnitEventArgs.AuraEventArgs e)
        {
            // Only the aura named "stunned" has a visual here, and only when a damage effect
            // exists. The effect is queued so it appears after pending animations.
            if (e.Aura.Name == "stunned" && DmgSmokeScript != null)
            {
                AddCodeJob(delegate
                {
                    DmgSmokeScript.ShowStunEffect();
                });
            }
        }

        private void OnAuraRemoved(object sender, UnitEventArgs.AuraEventArgs e)
        {
            if (e.Aura.Name == "stunned" && DmgSmokeScript != null)
            {
                AddCodeJob(delegate
                {
                    DmgSmokeScript.HideStunEffect();
                });
            }
        }

        private void OnActionPossible(object sender, EventArgs args)
        {
            // Read by UpdateHud to decide whether action buttons follow the mouse.
            _isAnActionPossible = true;
        }

        private void OnNoActionPossible(object sender, EventArgs args)
        {
            _isAnActionPossible = false;
        }

        private void OnUnhighlightAllActions(object sender, EventArgs args)
        {
            var hud = GetComponent<UnitHUD>();
            
            if (hud != null)
            {
                hud.IngameUI.UnhiglightAllActions();
            }
        }
        
        private void OnChangedTeam(object sender, UnitEventArgs.UnitEventArgs e)
        {
            // Team changes are shown as the "conquered" special animation with instant play
            // allowed, going through the same path as other special animations.
            OnSpecialAnimation(this, new UnitEventArgs.SpecialAnimationEventArgs("conquered", _unit, true));
        }
        
        private void OnUnitPlaced(object sender, UnitEventArgs.UnitEventArgs e)
        {
            // The move to the new placement is queued so the model jumps only after pending
            // animations have played.
            QueueUpdatePosition();
        }

        private void OnExecutedLayMineOrder(object sender, UnitEventArgs.UnitEventArgs e)
        {
            Unit mine = e.Unit;
            Vector3 minePosition = Manager.Terrain.GetScenePositionOfField(mine.Placement.Position);
            // First snaps the layer to its own field, then turns it toward the mine's field, then
            // plays its "attack" animation, all in queue order.
            AddJob(new PositionJob(transform, GetScenePositionOfField(_unit.Placement.Position)));
            AddJob(new SimpleTurnAnimationJob(transform, minePosition, !VisualUnit.VisuallyTurn));
            OnSpecialAnimation(null, new UnitEventArgs.SpecialAnimationEventArgs("attack", _unit, true));
        }

        private void OnVisualizeHideStatus(object sender, UnitEventArgs.VisualizeHideStatusEventArgs e)
        {
            // The whole hide-status visual runs as one queued step: message, position snap,
            // transparency change and cloak sound. The order-visualized notification is queued
            // after it.
            AddCodeJob(delegate
            {
                if (e.state)
                {
                    AddScrollingMessage(Translate("battlemessage_hidden"));
                }
                else
                {
                    AddScrollingMessage(Translate("battlemessage_not_hidden"));
                }
                UpdatePosition();
                setHideState(e.state);
                AnimationSoundPlayer animSoundPlayer = transform.GetComponentInChildren<AnimationSoundPlayer>();
                GameObject childGO = GetUnitGameObject();
                if (childGO != null)
                {
                    Animation anim = childGO.animation;
                    if (anim)
                    {
                        // The cloak clip is looked up by the unit's name plus "@cloak"; the sound
                        // plays only if both the clip and a sound player exist.
                        AnimationClip cloakClip = anim.GetClip(_unit.Name + "@cloak");
                        if (animSoundPlayer != null && cloakClip != null)
                        {
                            animSoundPlayer.PlayAnimationSound(anim.GetClip(_unit.Name + "@cloak"), false);
                        }
                    }
                }
            });
            QueueOrderVisualized(e);
        }

        private void OnActionUsed(object sender, EventArgs args)
        {
            var hud = GetComponent<UnitHUD>();
            if (hud != null)
            {
                // Unlike most handlers, the HUD refresh and the recolour happen immediately rather
                // than through the job queue.
                hud.IngameUI.Refresh(0);
            }
            UpdateUnitColor();
        }

        private void OnActionRefreshed(object sender, EventArgs args)
        {
            UpdateUnitColor();
        }

        private void OnSleepToggled(object sender, EventArgs args)
        {
            UpdateUnitColor();
        }

        private void OnPreviewAttack(object sender, UnitEventArgs.PreviewAttackResultOrder e)
        {
            // Stored for UpdateHud, which previews it and keeps the HUD visible while it is
            // non-null.
            _attackResult = e.AttackResult;
        }

        private void OnHealTaken(object sender, UnitEventArgs.HealTakenEventArgs e)
        {
            var healthModule = _unit.Modules.FindFirst<HealthModule>();
            // Health is read when the event fires and captured by the delegate, so the smoke level
            // reflects health at the time of this heal even if later events change it before the
            // job plays.
            float health = healthModule.Health;
            AddCodeJob(delegate
            {
                AddScrollingMessage(e.HPGain.ToString(), Color.green);
                updateSmoke(health);
            });
        }

        private void OnDamageTaken(object sender, UnitEventArgs.DamageTakenEventArgs e)
        {
            Logger.Log(_unit + " damage taken!", LogLevel.Log);
            var healthModule = _unit.Modules.FindFirst<HealthModule>();
            float health = healthModule.Health;
            AddCodeJob(delegate
            {
                // The loss is negated for display; for example, an HPLoss of 12 shows "-12" in
                // red. Health is captured before queuing, as in OnHealTaken.
                AddScrollingMessage((-1*e.HPLoss).ToString(), Color.red);
                updateSmoke(health);
            });
        }

        private void OnLevelUp(object sender, EventArgs args)
        {
            AddCodeJob(delegate
            {
                AddScrollingMessage(Translate("battlemessage_level_up"));
            });
        }

        private void OnResourceChanged(object sender, ResourceEventArgs e)
        {
            AddCodeJob(delegate
			{
                // The visibility layer and its team are checked when the job runs, not when the
                // event fires.
                VisibilityLayer layer = GameApplication.Instance.Game.Map.Visibility.CurrentLayer;
                // Only changes for the team of the current visibility layer are announced, and
                // zero deltas are ignored.
                if (layer != null && _unit.Team == layer.Team && e.DeltaValue != 0)
                {
                    // Ammo reaching exactly 0 gets its own message instead of the delta.
                    if (e.Type == "ammo" && e.Value == 0 ) 
                    {
                        AddScrollingMessage(Translate("battlemessage_out_of_ammo"));
                    }
                    else
                    {
                        string resourceType = Translate("battlemessage_resource_" + e.Type);
                        // The custom format puts a sign on both cases: a delta of 5 gives "+5
                        // <resource>" and -3 gives "-3 <resource>". Zero never gets here because
                        // of the check above.
                        AddScrollingMessage(string.Format("{0} {1}", e.DeltaValue.ToString("+#;-#"), resourceType));
                    }
                }
                // Every buffered message is flushed here, even when nothing was added, because
                // this callback is not tied to an animation that would release them one by one.
                PopAllBattleMessages();
            });
        }

        private void OnActionFailed(object sender, VisualisationModule.FailedActionEventArgs e)
        {
            // Each known reason maps to its own translation key and the message is buffered
            // immediately, not queued as a job. Reasons not listed add no message.
            switch (e.Reason)
            {
                case CannotInteractReason.NONE:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NONE"));
                    break;
                case CannotInteractReason.OUT_OF_AMMO:
                    AddScrollingMessage(Translate("battlemessage_action_failed_OUT_OF_AMMO"));
                    break;
                case CannotInteractReason.OUT_OF_MATERIAL:
                    AddScrollingMessage(Translate("battlemessage_action_failed_OUT_OF_MATERIAL"));
                    break;
                case CannotInteractReason.NOT_IN_RANGE:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NOT_IN_RANGE"));
                    break;
                case CannotInteractReason.NO_JOKER_ACTION:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NO_JOKER_ACTION"));
                    break;
                case CannotInteractReason.NO_ATTACK_ACTION:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NO_ATTACK_ACTION"));
                    break;
                case CannotInteractReason.NO_MOVE_ACTION:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NO_MOVE_ACTION"));
                    break;
                case CannotInteractReason.NO_FREE_FIELDS:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NO_FREE_FIELDS"));
                    break;
                case CannotInteractReason.NO_FREE_SLOTS:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NO_FREE_SLOTS"));
                    break;
                case CannotInteractReason.NO_HEALTH_MODULE:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NO_HEALTH_MODULE"));
                    break;
                case CannotInteractReason.ENEMIES_IN_SENSOR_RANGE:
                    AddScrollingMessage(Translate("battlemessage_action_failed_ENEMIES_IN_SENSOR_RANGE"));
                    break;
                case CannotInteractReason.NOT_CONQUERABLE:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NOT_CONQUERABLE"));
                    break;
                case CannotInteractReason.WRONG_AC:
                    AddScrollingMessage(Translate("battlemessage_action_failed_WRONG_AC"));
                    break;
                case CannotInteractReason.NO_HEAL_POWER:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NO_HEAL_POWER"));
                    break;
                case CannotInteractReason.NOTHING_TO_HEAL:
                    AddScrollingMessage(Translate("battlemessage_action_failed_NOTHING_TO_HEAL"));
                    break;
            }
        }

        private void OnMoveFailed(object sender, VisualisationModule.FailedMoveEventArgs e)
        {
            // Same pattern as OnActionFailed, for movement: one translation key per reason;
            // reasons not listed add no message.
            switch (e.Reason)
            {
                case InvalidHexReason.None:
                    AddScrollingMessage(Translate("battlemessage_move_failed_None"));
                    break;
                case InvalidHexReason.NotReachable:
                    AddScrollingMessage(Translate("battlemessage_move_failed_NotReachable"));
                    break;
                case InvalidHexReason.MayNotEnter:
                    AddScrollingMessage(Translate("battlemessage_move_failed_MayNotEnter"));
                    break;
                case InvalidHexReason.ContainerIsFull:
                    AddScrollingMessage(Translate("battlemessage_move_failed_ContainerIsFull"));
                    break;
                case InvalidHexReason.UnitTypeCannotBeLoaded:
                    AddScrollingMessage(Translate("battlemessage_move_failed_UnitTypeCannotBeLoaded"));
                    break;
                case InvalidHexReason.NoFreeAdjecentFields:
                    AddScrollingMessage(Translate("battlemessage_move_failed_NoFreeAdjecentFields"));
                    break;
            }
        }

        private void OnInteractWithUnit(object sender, UnitEventArgs.InteractWithUnitEventArgs e)
        {
            Hex fieldPos = e.TargetUnit.Placement.Position;
            Vector3 scenePos = GetScenePositionOfField(fieldPos);
            
            // Assumes the target has a controller; the same lookup is repeated below into
            // tgtUnitController.
            _targetUnit = Manager.GetUnitControllerByUnit(e.TargetUnit);
            Logger.Log(_unit + " interacts with " + _targetUnit, LogLevel.Log);
            // If the target is visible while this unit is not, or when fast forward is on, no
            // animation is queued; only the colour refresh and the order-visualized notification
            // go through the queue.
            if (_targetUnit.IsVisible && !Manager.IsVisible(_unit, false))
            {
                QueueOrderVisualized(e);
                return;
            }
            if (IsFastForward())
            {
                QueueOrderVisualized(e);
                return;
            }
            string model = e.Tool.Animation;
            UnitController tgtUnitController = Manager.GetUnitControllerByUnit(e.TargetUnit);
            
            // For a target other than this unit, both queues are synced before the shot and this
            // unit turns to face the target's field. A self-interaction skips both.
            if (_unit != e.TargetUnit)
            {
                Sync(tgtUnitController);
                AddJob(new SimpleTurnAnimationJob(transform, scenePos, !VisualUnit.VisuallyTurn));
            }
            
            if (VisualUnit.Animated)
            {
                GameObject targetPrefab = _targetUnit.VisualUnit.Prefab;

                // The ShootAt child is searched in the target's prefab. Its local position is
                // added to the field position, so the shot aims at that point rather than at the
                // field centre.
                GameObject shootToGameObject = GetTaggedChild(targetPrefab.transform, "ShootAt");
                if (shootToGameObject != null)
                {
                    scenePos += shootToGameObject.transform.localPosition;
                }
                // The attack sequence is: start clip, attack animation toward scenePos, sync with
                // the target so its reaction follows the shot, colour and notification, message
                // flush, and finally the same start clip with its two arguments changed from 1, 0
                // to -1, 1.
                AddJob(new SpecialAnimationJob(this, _unit.Name + "@attack_start", 1.0f, 0.0f));
                AddJob(new AttackAnimationJob(this, scenePos, e.Tool.Type, GameComponent.HexEdge * 0.5f));
                
                // sync post
                if (_unit != e.TargetUnit)
                {
                    Sync(tgtUnitController);
                }
                
                // update color on attack used
                QueueOrderVisualized(e);
                AddCodeJob(delegate
                {
                    PopAllBattleMessages();
                });
                
                AddJob(new SpecialAnimationJob(this, _unit.Name + "@attack_start", -1.0f, 1.0f));
            }
            else
            {
                QueueOrderVisualized(e);
            }
        }

        private void OnSpecialAnimation(object sender, UnitEventArgs.SpecialAnimationEventArgs e)
        {
            // The clip name is "<unit name>@<animation name>"; the job is built before the branch
            // because both paths use it.
            var specAnimJob = new SpecialAnimationJob(this, _unit.Name + "@" + e.AnimationName, 1, 0);
            if (IsVisible && !IsFastForward())
            {
                // The event's PlayInstantly flag decides whether Start may flush this job without
                // waiting, when it sits at the head of the queue at startup.
                specAnimJob.CanInstaPlay = e.PlayInstantly;
                AddJob(specAnimJob);
                QueueOrderVisualized(e);
                AddCodeJob(delegate
                {
                    PopAllBattleMessages();
                });
            }
            else
            {
                // When unseen or fast-forwarding, the animation is not played frame by frame. A
                // queued callback calls InstaPlay on it, so the unit still ends up in the state
                // the animation leaves.
                AddCodeJob(delegate
                {
                    specAnimJob.InstaPlay();
                });

                QueueOrderVisualized(e);
            }
        }

        private void OnMoveUnit(object sender, UnitEventArgs.MoveUnitEventArgs e)
        {
            Logger.Log("OnMoveUnit", LogLevel.Log);
            // The visible part of the path drives the choices below: a fully invisible path just
            // snaps the position; fast forward jumps to the last visible pose; otherwise the
            // visible section is animated.
            VisiblePath vPath = new VisiblePath(Manager, e.Path);

            if (vPath.Invisible)
            {
                QueueUpdatePosition();
                QueueOrderVisualized(e);
                return;
            }
            if (IsFastForward())
            {
                AddCodeJob(delegate
                {
                    if (vPath.HasFinalDestination)
                    {
                        // With a final visible destination the model takes that pose; otherwise it
                        // falls back to the unit's own placement.
                        transform.position = vPath.FinalPosition;
                        transform.rotation = vPath.FinalRotation;
                    }
                    else
                    {
                        UpdatePosition();
                    }
                });
                QueueOrderVisualized(e);
                return;
            }
            AddCodeJob(delegate
            {
                // The unit is marked dynamic only once its move job comes up, and the flag is
                // cleared by the last callback in this method.
                Manager.SetUnitDynamic(this, true);
            });
            if (VisualUnit.Animated)
            {
                float targetAnimSpeed = VisualUnit.AnimSpeed;
                float targetSpeed = VisualUnit.Speed;
                float targetMaxSpeed = VisualUnit.MaxSpeed;
                // A turn is added only when the visible section begins at the start of the path;
                // one that starts partway along skips the turn.
                if (vPath.StartIndex == 0)
                {
                    AddJob(new SimpleTurnAnimationJob(transform, vPath.GetScenePositionOfField(0), vPath.GetScenePositionOfField(1), !VisualUnit.VisuallyTurn));
                }
                // Queued before the move job, so the notification and recolour happen as the
                // movement starts rather than after it ends.
                QueueOrderVisualized(e);
                LegacyMoveAnimationJob mj = new LegacyMoveAnimationJob(this, vPath.Path, vPath.StartIndex, vPath.StopIndex, null);
                // Units tagged "flying" ignore terrain; the others align to the normal of the
                // field at StopIndex - 1, the last field of the visible section.
                bool followTopo = !_unit.Tags.Contains("flying");
                mj.FollowTopology = followTopo;
                mj.TargetNormal = followTopo ? GetSceneNormalOfField(vPath.Path[vPath.StopIndex - 1]) : Vector3.up;
                mj.SetSpeeds(targetAnimSpeed, targetSpeed, targetMaxSpeed);
                AddJob(mj);
            }
            else
            {
                if (vPath.StartIndex == 0) {
                    // The non-animated path turns toward field 1 only, and then moves along the
                    // whole path at VisualUnit.Speed.
                    AddJob(new SimpleTurnAnimationJob(transform, vPath.GetScenePositionOfField(1), !VisualUnit.VisuallyTurn));
                }
                QueueOrderVisualized(e);
                SimpleMoveAnimationJob mj = new SimpleMoveAnimationJob(transform, vPath.Path, Manager, null);
                mj.Speed = VisualUnit.Speed;
                AddJob(mj);
            }
            AddCodeJob(delegate
            {
                Manager.SetUnitDynamic(this, false);
                PopAllBattleMessages();
            });
        }

        public void VisualizeDead() 
        {
            // An unseen unit gets no death visual; the check uses visibility at call time, not
            // when the queue drains.
            if (!IsVisible)
            {
                return;
            }
            // Queued so the death effect follows all pending animations. Buffered messages are
            // flushed, then the smoke explosion plays (if a damage effect exists), then the
            // manager takes over the Unit child for the rest of the death visual.
            AddCodeJob(delegate
            {
                PopAllBattleMessages();
                if (DmgSmokeScript != null)
                {
                    DmgSmokeScript.Explode();
                }
                Manager.VisualizeDead(_unit, GetUnitGameObject());
            });
        }
        #endregion
    }
}
