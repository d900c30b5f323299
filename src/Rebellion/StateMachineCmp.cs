/*
 * Drives a unit's behaviour through a main state machine (idle, attack, ability casting and
 * action, sleep and wake, walk, auto-move, die) and gives heroes a second movement machine (stand,
 * walk, auto-move, empty) that runs alongside it. Init builds or restarts the machines, Update
 * ticks them every frame and copies the main state into CurrentState, and the Handle methods route
 * events. For heroes, movement and stand events go to both machines, while other units use the
 * main machine only. Stun and death force the machines to idle or shut them down.
 */
using UnityEngine;
using Rebellion;

namespace Rebellion
{
    public sealed class StateMachineCmp
        : UnitComponent, IInitializable, IBulletEvents, IDestroyListener, IHeroVisual
    {
        /// <summary>
        /// Null until the first Init; HandleEvent checks for that, but IsFSMState, Update,
        /// OnStateUpdate and OnDead do not.
        /// </summary>
        private StateMachine _machine;
        /// <summary>
        /// Built only for heroes and stays null for other units.
        /// </summary>
        private StateMachine _movementMachine;
        private Unit2 _unit;


        /// <summary>
        /// Set in the inspector to pick the main machine's start state when it is built (Empty,
        /// Sleep, otherwise Idle). Update overwrites it with the live state every frame, so a later
        /// rebuild starts from whatever state was last recorded.
        /// </summary>
        public UnitState CurrentState = UnitState.Idle;
        /// <summary>
        /// Picks the movement machine's start state: Empty, otherwise Stand. Nothing here updates
        /// it at runtime.
        /// </summary>
        public UnitState MoveState = UnitState.Stand;

        public StateMachine MovementMachine
        {
            get { return _movementMachine; }
        }

        public void Init(Unit2 unit)
        {
            bool rebuild = _machine == null || _unit != unit
                || (unit.Kind == UnitKind2.Hero && _movementMachine == null);
            _unit = unit;
            // The machines are built on the first Init and rebuilt when a different unit (or a hero
            // without a movement machine) is passed. Other calls restart the existing machines.
            if (rebuild)
            {
                BuildStateMachine(unit);
                if (_unit.Kind == UnitKind2.Hero)
                {
                    BuildMovementMachine(unit);
                }
            }


            _machine.Start();
            if (_unit.Kind == UnitKind2.Hero)
            {
                _movementMachine.Start();
            }
        }

        /// <summary>
        /// Does nothing; the machines are left running when the unit is destroyed.
        /// </summary>
        public void OnDestroyed(Unit2 unit, bool gameOver)
        {
        }

        /// <summary>
        /// Each state lists the events it reacts to and the state they lead to. Die is mapped only
        /// on the machine's GlobalState, not on any single state.
        /// </summary>
        private void BuildStateMachine(Unit2 unit)
        {
            IdleState idle = new IdleState(unit);
            idle.AddTransition(StateEvent2.Idle, UnitState.Idle);
            idle.AddTransition(StateEvent2.Attack, UnitState.Attack);
            idle.AddTransition(StateEvent2.CastAbility, UnitState.CastAbility);
            idle.AddTransition(StateEvent2.AbilityAction, UnitState.AbilityAction);
            idle.AddTransition(StateEvent2.Sleep, UnitState.Sleep);
            idle.AddTransition(StateEvent2.Move, UnitState.Walk);
            idle.AddTransition(StateEvent2.AutoMove, UnitState.AutoMove);

            // Attack leaves only by finishing or by casting an ability; it has no Idle or Move
            // mapping.
            AttackState attack = new AttackState(unit);
            attack.AddTransition(StateEvent2.CastAbility, UnitState.CastAbility);
            attack.AddTransition(StateEvent2.FinishAttack, UnitState.Idle);

            CastAbilityState castAbility = new CastAbilityState(unit);
            castAbility.AddTransition(StateEvent2.FinishCastAbility, UnitState.Idle);
            castAbility.AddTransition(StateEvent2.AbilityAction, UnitState.AbilityAction);

            AbilityActionState abilityAction = new AbilityActionState(unit);
            abilityAction.AddTransition(StateEvent2.AutoMove, UnitState.AutoMove);
            abilityAction.AddTransition(StateEvent2.FinishAbilityAction, UnitState.Idle);

            EmptyState empty = new EmptyState(unit);
            empty.AddTransition(StateEvent2.Idle, UnitState.Idle);
            empty.AddTransition(StateEvent2.Attack, UnitState.Attack);
            empty.AddTransition(StateEvent2.CastAbility, UnitState.CastAbility);
            empty.AddTransition(StateEvent2.AbilityAction, UnitState.AbilityAction);
            empty.AddTransition(StateEvent2.Sleep, UnitState.Sleep);
            empty.AddTransition(StateEvent2.Move, UnitState.Walk);
            empty.AddTransition(StateEvent2.AutoMove, UnitState.AutoMove);

            WakeState wake = new WakeState(unit);
            wake.AddTransition(StateEvent2.Idle, UnitState.Idle);

            // Sleep leaves only through Wake, and Wake only leads to Idle, so a sleeping unit must
            // be woken before it can act.
            SleepState sleep = new SleepState(unit);
            sleep.AddTransition(StateEvent2.Wake, UnitState.Wake);

            // The main machine's Walk slot is a MovementAction, unlike the movement machine's
            // WalkState.
            MovementAction walk = new MovementAction(unit);
            walk.AddTransition(StateEvent2.Idle, UnitState.Idle);
            walk.AddTransition(StateEvent2.Move, UnitState.Walk);
            walk.AddTransition(StateEvent2.AutoMove, UnitState.AutoMove);
            walk.AddTransition(StateEvent2.CastAbility, UnitState.CastAbility);
            walk.AddTransition(StateEvent2.Attack, UnitState.Attack);

            AutoMoveState autoMove = new AutoMoveState(unit);
            autoMove.AddTransition(StateEvent2.AutoMove, UnitState.AutoMove);
            autoMove.AddTransition(StateEvent2.FinishAutoMove, UnitState.Idle);

            // Die gets no outgoing transitions, so the main machine stays in it once entered.
            DieState die = new DieState(unit);
            if (CurrentState == UnitState.Empty)
            {
                _machine = new StateMachine(empty);
            }
            else if (CurrentState == UnitState.Sleep)
            {
                _machine = new StateMachine(sleep);
            }
            else
            {
                _machine = new StateMachine(idle);
            }

            _machine.AddState(idle);
            _machine.AddState(attack);
            _machine.AddState(castAbility);
            _machine.AddState(abilityAction);
            _machine.AddState(die);
            _machine.AddState(empty);
            _machine.AddState(wake);
            _machine.AddState(sleep);
            _machine.AddState(walk);
            // Heroes get no AutoMove state in the main machine; their auto-move state is in the
            // movement machine, although several main-machine states still map AutoMove.
            if (unit.Kind != UnitKind2.Hero)
            {
                _machine.AddState(autoMove);
            }

            _machine.GlobalState.AddTransition(StateEvent2.Die, UnitState.Die);
        }

        /// <summary>
        /// Here Idle maps to Stand, so one Idle event sent to both machines puts a hero's main
        /// machine in Idle and its movement machine in Stand.
        /// </summary>
        private void BuildMovementMachine(Unit2 unit)
        {
            StandState stand = new StandState(unit);
            stand.AddTransition(StateEvent2.Move, UnitState.Walk);
            stand.AddTransition(StateEvent2.AutoMove, UnitState.AutoMove);

            WalkState walk = new WalkState(unit);
            walk.AddTransition(StateEvent2.Idle, UnitState.Stand);
            walk.AddTransition(StateEvent2.Move, UnitState.Walk);
            walk.AddTransition(StateEvent2.AutoMove, UnitState.AutoMove);

            AutoMoveState
                autoMove = new AutoMoveState(unit);
            autoMove.AddTransition(StateEvent2.Idle, UnitState.Stand);
            autoMove.AddTransition(StateEvent2.AutoMove, UnitState.AutoMove);
            autoMove.AddTransition(StateEvent2.FinishAutoMove, UnitState.Stand);

            EmptyState empty = new EmptyState(unit);
            empty.AddTransition(StateEvent2.Idle, UnitState.Stand);
            empty.AddTransition(StateEvent2.Move, UnitState.Walk);
            empty.AddTransition(StateEvent2.AutoMove, UnitState.AutoMove);
            if (this.MoveState == UnitState.Empty)
            {
                this._movementMachine = new StateMachine(empty);
            }
            else
            {
                this._movementMachine = new StateMachine(stand);
            }

            this._movementMachine.AddState(stand);
            this._movementMachine.AddState(walk);
            this._movementMachine.AddState(autoMove);
            this._movementMachine.AddState(empty);
        }

        /// <summary>
        /// Returns false before Init; otherwise returns the main machine's result.
        /// </summary>
        public bool HandleEvent(StateEvent2 eventType, EventData logicEventArgs)
        {
            if (_machine == null)
            {
                return false;
            }

            return _machine.HandleEvent(eventType, logicEventArgs);
        }

        public bool HandleMovementEvent(StateEvent2 eventType, EventData logicEventArgs)
        {
            // _unit is set only by Init and is read without a null check, so Init must have run
            // before this is called.
            if (_unit.Kind == UnitKind2.Hero)
            {
                if (this._movementMachine == null)
                {
                    return false;
                }

                // The main machine's result is discarded; only the movement machine's answer is
                // returned.
                _machine.HandleEvent(eventType, logicEventArgs);
                return this._movementMachine.HandleEvent(eventType, logicEventArgs);
            }
            else
            {
                if (_machine == null)
                {
                    return false;
                }

                return _machine.HandleEvent(eventType, logicEventArgs);
            }
        }

        /// <summary>
        /// Sends Idle: for a hero this idles the main machine and moves the movement machine to
        /// Stand; other units only idle.
        /// </summary>
        public bool HandleStandEvent(EventData logicEventArgs)
        {
            if (_unit.Kind == UnitKind2.Hero)
            {
                if (this._movementMachine == null)
                {
                    return false;
                }

                _machine.HandleEvent(StateEvent2.Idle, logicEventArgs);
                return this._movementMachine.HandleEvent(StateEvent2.Idle, logicEventArgs);
            }
            else
            {
                if (_machine == null)
                {
                    return false;
                }

                return _machine.HandleEvent(StateEvent2.Idle, logicEventArgs);
            }
        }

        public bool IsFSMState(UnitState state)
        {
            // No null check, so Init must have run first.
            return _machine.CurrentState.Id == state;
        }

        public bool IsMovementState(UnitState state)
        {
            if (_unit.Kind == UnitKind2.Hero)
            {
                // For heroes, movement state is read from the movement machine; for others it is
                // the main machine's state.
                return this._movementMachine.CurrentState.Id == state;
            }
            else
            {
                return _machine.CurrentState.Id == state;
            }
        }

        /// <summary>
        /// Unity calls this every frame, so Init must have run before the component's first update.
        /// </summary>
        private void Update()
        {
            _machine.Update();

            if (_unit.Kind == UnitKind2.Hero)
            {
                this._movementMachine.Update();
            }

            // Keeps the public field in step with the live state; BuildStateMachine reads it on
            // the next rebuild.
            CurrentState = _machine.CurrentState.Id;
        }

        public void OnStateUpdate(UnitState2 state)
        {
            // Reacts only when the change includes the Stun bit and the controller currently has
            // Stun, meaning the stun is being applied, not removed.
            if ((state & UnitState2.Stun) != 0 && controller.HasState(UnitState2.Stun))
            {
                // Idle only moves states that map it, such as Idle, Walk or Empty; Attack,
                // CastAbility and Sleep ignore it.
                _machine.HandleEvent(StateEvent2.Idle, PlayAnimData.Default);
                if (_unit.Kind == UnitKind2.Hero)
                {
                    this._movementMachine.HandleEvent(StateEvent2.Idle, PlayAnimData.Default);
                }
            }
        }

        /// <summary>
        /// Shuts down both machines on death; further Update calls still tick them.
        /// </summary>
        public void OnDead(Unit2 killedUnit, Unit2 attacker)
        {
            _machine.Shutdown();
            if (_unit.Kind == UnitKind2.Hero)
            {
                this._movementMachine.Shutdown();
            }
        }

        /// <summary>
        /// Cleans up whatever the current state is, not only an auto-move state. The machines are
        /// null-checked, but _unit must already be set by Init.
        /// </summary>
        public void StopAutoMove()
        {
            if (_machine != null)
            {
                _machine.CleanupCurrentState();
            }

            if (_unit.Kind == UnitKind2.Hero)
            {
                if (this._movementMachine != null)
                {
                    this._movementMachine.CleanupCurrentState();
                }
            }
        }
    }
}
