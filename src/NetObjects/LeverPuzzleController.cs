/*
 * Checks the order in which levers are lowered and opens an altar when the order matches the key.
 * Each LeverTerminal reports a lowering through CmdLeverLowered, which is sent as a command. The
 * handler registered in OnInit passes it to AuthLeverLowered, which appends the index to
 * LeverSequence in the terminal data and evaluates it. At three entries, a match with
 * m_KeySequence moves to Solved, whose entry opens the altar. A mismatch clears the list, raises
 * every lever again and plays a failure sound.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects
{
    public class LeversPuzzleControllerData : NewTerminalData
    {
        public override NetDataType DataType
        {
            get
            {
                return NetDataType.LeversPuzzleControllerData;
            }
        }

        /// <summary>
        /// Reads fields in exactly the order Serialize writes them: base fields first, then the int
        /// list. Changing one side without the other breaks the data.
        /// </summary>
        public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            this.LeverSequence = NetData.DeserializeList<int>(reader, (Transport.NetworkReader r) => r.ReadInt32());
        }

        public override void Serialize(Transport.NetworkWriter writer)
        {
            base.Serialize(writer);
            NetData.SerializeList<int>(writer, this.LeverSequence, delegate (Transport.NetworkWriter w, int i)
            {
                w.Write(i);
            });
        }

        /// <summary>
        /// Lever indices in the order they were lowered since the last reset.
        /// </summary>
        public List<int> LeverSequence = new List<int>();
    }

    [RequireComponent(typeof(Sound))]
    public class LeversPuzzleController : NewTerminal<LeversPuzzleControllerData>
    {
        public NewTerminal<LeversPuzzleControllerData>.INewTerminalState UnsolvedState
        {
            get
            {
                return this.GetStateById("Unsolved");
            }
        }

        public NewTerminal<LeversPuzzleControllerData>.INewTerminalState SolvedState
        {
            get
            {
                return this.GetStateById("Solved");
            }
        }

        protected override Dictionary<string, NewTerminal<LeversPuzzleControllerData>.INewTerminalState> StatesRegisterCreator
        {
            get
            {
                NewTerminal<LeversPuzzleControllerData>.INewTerminalState unsolved = new LeversPuzzleController.Unsolved(this);
                NewTerminal<LeversPuzzleControllerData>.INewTerminalState solved = new LeversPuzzleController.Solved(this);
                return new Dictionary<string, NewTerminal<LeversPuzzleControllerData>.INewTerminalState>
                {
                    {
                        unsolved.Id,
                        unsolved
                    },
                    {
                        solved.Id,
                        solved
                    }
                };
            }
        }

        /// <summary>
        /// Every instance registers the handler at init, but AuthLeverLowered ignores the command
        /// unless this instance has authority.
        /// </summary>
        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            this.Identity.RegisterCommandHandler<Transport.LeverLoweredCmd>(delegate (Transport.LeverLoweredCmd cmd)
            {
                this.AuthLeverLowered(cmd.LeverIndex);
            });
        }

        public void CmdLeverLowered(int index)
        {
            this.SendCommand<Transport.LeverLoweredCmd>(new Transport.LeverLoweredCmd
            {
                LeverIndex = index
            });
        }

        private void AuthLeverLowered(int index)
        {
            if (!this.HasAuthority)
            {
                return;
            }
            // Once Solved, lowerings are not recorded, so the levers stay down.
            if (this.State.IsEqual(this.UnsolvedState))
            {
                this.Data.LeverSequence.Add(index);
                base.SetDirty(null);
                this.AuthUpdatePuzzle();
            }
        }

        private void AuthUpdatePuzzle()
        {
            if (!this.HasAuthority)
            {
                return;
            }
            // Fewer than three entries just wait. With key 2, 3, 1, lowerings 2, 1, 3 fail at
            // position 1 and reset, while 2, 3, 1 match at all three positions and solve.
            if (this.Data.LeverSequence.Count == 3)
            {
                bool flag = true;
                for (int i = 0; i < 3; i++)
                {
                    if (this.Data.LeverSequence[i] != this.m_KeySequence[i])
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    this.AuthSetState(this.SolvedState);
                    return;
                }
                this.AuthResetLevers();
                return;
            }
            else if (this.Data.LeverSequence.Count > 3)
            {
                // The path above resolves the list at exactly three entries and never grows it
                // further, but any longer list is cleared too.
                this.AuthResetLevers();
            }
        }

        private void AuthResetLevers()
        {
            if (!this.HasAuthority)
            {
                return;
            }
            this.Data.LeverSequence.Clear();
            base.SetDirty(null);
            // CmdRaise acts only on Lowered levers, so raised ones are left alone. This includes
            // raising the lever whose lowering completed a wrong sequence.
            foreach (LeverTerminal leverTerminal in this.m_Levers)
            {
                leverTerminal.CmdRaise();
            }
            this.Sound.CmdPlay(this.m_FailureSoundId, 10f, true, false);
        }

        [SerializeField]
        private List<LeverTerminal> m_Levers;

        [SerializeField]
        private AltarTerminal m_Altar;

        [SerializeField]
        private string m_FailureSoundId;

        [SerializeField]
        private string m_SuccessSoundId;

        /// <summary>
        /// The expected order of lever index values. Entries are compared position by position.
        /// </summary>
        private int[] m_KeySequence = new int[] { 2, 3, 1 };

        public class Unsolved : NewTerminal<LeversPuzzleControllerData>.NewTerminalState<LeversPuzzleController>
        {
            public override string Id
            {
                get
                {
                    return "Unsolved";
                }
            }

            public Unsolved(LeversPuzzleController terminal) : base(terminal)
            {
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
            }
        }

        public class Solved : NewTerminal<LeversPuzzleControllerData>.NewTerminalState<LeversPuzzleController>
        {
            public override string Id
            {
                get
                {
                    return "Solved";
                }
            }

            public Solved(LeversPuzzleController terminal) : base(terminal)
            {
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                // CmdOpen does nothing if the altar is already open.
                this.Terminal.m_Altar.CmdOpen();
                this.Terminal.Sound.CmdPlay(this.Terminal.m_SuccessSoundId, 10f, true, false);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
            }
        }
    }
}
