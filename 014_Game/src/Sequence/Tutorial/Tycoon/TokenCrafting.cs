/*
 * Follows one crafting cycle of the building's production component and reports each stage on its
 * own output: pending when work starts, done when a token completes, and claimed when it is
 * claimed. Production events only move a private state forward one step at a time. Run reads that
 * state on each tick, fires the matching output and itself advances started to crafting. Once the
 * block has been entered, the remaining work time is written to the result on every run, and after
 * finishing, later runs succeed with no output.
 */
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Data;
using Token = Game.Data.Token;
using Game.Data.Economy;
using Game.Menus.Debug;
using Game.Utils.Extensions;
using Ixtarex.Sequences;
using System;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("TokenCrafting", "Tutorial/Tycoon")]
    public class TokenCrafting : TycoonBlock
    {
        #region Serialise Fields
        protected Connection started, completed, claimed;

        protected override int CountDown => Crafting != null ? Crafting.WorkTimeLeft.SmartSeconds() : 0;

        /// <summary>
        /// Set on the first entry through the main input; later entries do not reset the state.
        /// </summary>
        bool IsSet = false;
        /// <summary>
        /// Progresses through none, started, crafting, claimable and claimed in that order; each
        /// handler accepts only the step directly after the current one.
        /// </summary>
        State state = State.none;
        /// <summary>
        /// Makes sure "done" fires only once while waiting for the claim.
        /// </summary>
        bool IsDoneSent = false;
        #endregion

        #region Methods
        public TokenCrafting()
        {
            this.started = AddOutput("pending");
            this.completed = AddOutput("done");
            this.claimed = AddOutput("claimed");

            this.timeleft = AddResult("remaining time", typeof(int));
        }

        protected override void RegisterEvents()
        {
            if (Crafting != null)
            {
                // These subscriptions need a production component at registration time; without
                // one, no event can advance the state.
                Crafting.OnWorkStarted += Crafting_OnWorkStarted;
                Crafting.OnTokenCompleted += Crafting_OnTokenCompleted;
                Crafting.OnTokenClaimedConfirmed += Crafting_OnTokenClaimed;
            }
        }

        protected override void DeregisterEvents()
        {
            if (Crafting != null)
            {
                Crafting.OnWorkStarted -= Crafting_OnWorkStarted;
                Crafting.OnTokenCompleted -= Crafting_OnTokenCompleted;
            }
        }

        void Crafting_OnWorkStarted(object sender, EventArgs e)
        {
            if (state == State.none)
            {
                state = State.started;
            }
        }

        /// <summary>
        /// A completion counts only after Run has moved the state to crafting; one that arrives
        /// while the state is still started is ignored.
        /// </summary>
        void Crafting_OnTokenCompleted(ProductionComponent sender, Token token)
        {
            if (state == State.crafting)
            {
                state = State.claimable;
            }
        }

        /// <summary>
        /// A claim that arrives before completion has been seen is ignored.
        /// </summary>
        void Crafting_OnTokenClaimed(ProductionComponent sender, Token token)
        {
            if (state == State.claimable)
            {
                state = State.claimed;
            }
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (HasFinished)
            {
                r.Set(null, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
            }
            else
            {
                if (input == inConnection && !IsSet)
                {
                    IsSet = true;
                    state = State.none;
                    this.Flow.ProgressionTracking__dbg(Game.Tutorial.ProgressionState.Initialized, this.Sequence, this);
                }

                if (IsSet)
                {
                    this.Flow.ProgressionTracking__dbg(Game.Tutorial.ProgressionState.Pending, this.Sequence, this);

                    switch(state)
                    {
                        // Fires the pending output without finishing, and moves the state on so
                        // this output is sent only once.
                        case State.started:
                            r.Set(started, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, false);
                            state = State.crafting;
                            this.Flow.ProgressionTracking__dbg(Game.Tutorial.ProgressionState.Pending, this.Sequence, this);
                            break;

                        case State.crafting:
                            // Waits here until the completion event advances the state.
                            r.setPending();
                            this.Flow.ProgressionTracking__dbg(Game.Tutorial.ProgressionState.Pending, this.Sequence, this);
                            break;

                        case State.claimable:
                            if (IsDoneSent)
                            {
                                r.setPending();
                                break;
                            }
                            IsDoneSent = true;
                            // If nothing is linked to claimed, done finishes the block; otherwise
                            // the block stays alive and pending until the claim arrives.
                            r.Set(completed, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, !claimed.Connected);
                            HasFinished = !claimed.Connected;
                            var StateNeeded = HasFinished ? Game.Tutorial.ProgressionState.Finished : Game.Tutorial.ProgressionState.Pending;
                            this.Flow.ProgressionTracking__dbg(StateNeeded, this.Sequence, this);
                            break;

                        case State.claimed:
                            r.Set(claimed, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
                            HasFinished = true;
                            this.Flow.ProgressionTracking__dbg(Game.Tutorial.ProgressionState.Finished, this.Sequence, this);
                            break;
                    }

                    // Written after the switch so every run reports the current countdown, which
                    // is 0 when there is no production component.
                    timeleft.SetValue(CountDown, context);
                }

                if (HasFinished)
                {
                    DeregisterEvents();
                }
            }
        }

        private enum State
        {
            none,
            started,
            crafting,
            claimable,
            claimed,
        }

        #endregion
    }
}
