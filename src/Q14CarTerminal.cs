/*
 * A quest car whose state runs through EmptyTank, FilledTank, RidingCar and ArrivedCar. Using the
 * empty tank fills it once the fuel task is done, and using the filled car opens a window for the
 * player who used it. Passengers are added or removed through the command handlers set up in
 * OnInit and kept in the replicated Q14CarTerminalData. Entering RidingCar sends every passenger
 * to a random point near the destination. On each local passenger's client it runs a timed
 * coroutine that ties the player and camera first to the car and then to the second jeep, then
 * returns control and sets ArrivedCar.
 */
using System.Collections;
using System.Collections.Generic;
using BrandNewUI;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using NewNetMsg;

public class Q14CarTerminal : NewTerminal<Q14CarTerminalData>
{
    [SerializeField] Transform SecondJeep;

    /// <summary>
    /// Reads through to Data on every access, so it still holds the current list after
    /// deserialization replaces it.
    /// </summary>
    public List<UID> Passengers { get { return Data.Passengers; } }

    private Vector3 DestinationPoint
    {
        get
        {
            // Each read picks a new point: insideUnitCircle returns a point within radius 1, and
            // its x and y become offsets on x and z, with y unchanged. For destination (10, 2, 20)
            // and circle point (0.3, -0.5), the result is (10.3, 2, 19.5).
            var circlePoint = Random.insideUnitCircle;

            return new Vector3(destination.position.x + circlePoint.x, destination.position.y, destination.position.z + circlePoint.y);
        }
    }

    [SerializeField] private Transform destination;

    [SerializeField] private Light[] lights;

    [SerializeField] private TheKartKiller KartKiller;

    #region Состояния и их свойства

    public INewTerminalState EmptyTankState { get { return GetStateById("EmptyTank"); } }
    public INewTerminalState FilledTankState { get { return GetStateById("FilledTank"); } }
    public INewTerminalState RidingCarState { get { return GetStateById("RidingCar"); } }
    public INewTerminalState ArrivedCarState { get { return GetStateById("ArrivedCar"); } }

    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
    {
        get
        {
            var emptyTank = new EmptyTank(this);
            var filledTank = new FilledTank(this);
            var ridingCar = new RidingCar(this);
            var arrivedCar = new ArrivedCar(this);

            return new Dictionary<string, INewTerminalState>
            {
                { emptyTank.Id, emptyTank },
                { filledTank.Id, filledTank },
                { ridingCar.Id, ridingCar },
                { arrivedCar.Id, arrivedCar }
            };
        }
    }

    #endregion

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        if (hasAuthority)
        {
            // The authority starts with an empty list and marks it dirty so that the cleared list
            // is sent out.
            Data.Passengers.Clear();
            SetDirty("Clear Passangers");
        }

        Identity.RegisterCommandHandler<Q14CarTerminalAddPassengerCmd>(cmd =>
        {
            // There is no duplicate check: a player added twice is listed twice, and the remove
            // handler below takes out only the first match.
            Data.Passengers.Add(cmd.Player);
            SetDirty("AddPassanger");

            var player = Locator.ObjectCreator.Get<Player>(cmd.Player);
            // The list entry is kept even when the player object is not found on this side.
            if (player != null)
                player.States.CmdSetInBuilding(player.Position, transform.position, true);
        });

        Identity.RegisterCommandHandler<Q14CarTerminalRemovePassengerCmd>(cmd =>
        {
            Data.Passengers.Remove(cmd.Player);
            SetDirty("RemovePassanger");

            var player = Locator.ObjectCreator.Get<Player>(cmd.Player);
            if (player != null)
                player.States.CmdNormal();
        });
    }

    public void SetCameraToCarEtc(Player player)
    {
        // Only the client that owns this player runs the cutscene; every other client returns
        // here, as does a null player.
        if (player == null || !player.HasAuthority)
            return;

        player.ToggleGodeMode();
        player.MindSystem.Think("S14TheCarStart");

        BackgroundMusic.Instance.StopMusic();

        // The far clip plane is raised for the ride and set to 80 when the coroutine finishes, not
        // back to its earlier value.
        CameraMovement.instance.GetComponent<Camera>().farClipPlane = 3000f;

        CameraMovement.instance.targetNotPlayer = true;
        CameraMovement.instance.targetTransform = gameObject.transform;

        StartCoroutine(GetControlsBack(player));
    }

    private IEnumerator GetControlsBack(Player player)
    {
        // The player is pinned to a point every frame in three phases: 10 s at the car, then 20 s
        // at the car with fog off and a black background, then 25.2 s at the second jeep. That is
        // 55.2 s in all before the black screen.
        var startTime = Time.time;
        while(startTime + 10f > Time.time)
        {
            player.transform.position = gameObject.transform.position;
            yield return null;
        }

        player.MindSystem.Think("S14TheCarStorm");

        RenderSettings.fog = false;

        Camera.main.GetComponent<GlobalFog>().enabled = false;
        Camera.main.clearFlags = CameraClearFlags.Color;
        // The background colour is saved here so that it can be restored after the black storm
        // phase.
        Color baseColor = Camera.main.backgroundColor;
        Camera.main.backgroundColor = Color.black;

        startTime = Time.time;
        while (startTime + 20f > Time.time)
        {
            player.transform.position = gameObject.transform.position;
            yield return null;
        }

        player.MindSystem.Think("S14TheCarCliff");

        startTime = Time.time;
        while (startTime + 25.2f > Time.time)
        {
            player.transform.position = SecondJeep.position;
            yield return null;
        }

        player.Windows.OpenOrQueueWindow(WindowType.BlackScreen);

        // Control, state and tile code are restored 0.75 s into the black screen, which then stays
        // for another 0.5 s.
        yield return new WaitForSeconds(0.75f);
        player.Control.enabled = true;
        player.States.CmdNormal();
        // The tile code is recomputed from the player's position, which is now at the second jeep.
        player.Identity.UpChangeTileCode(TileTemplate.GetIndex(player.transform.position).ToCode());
        player.ToggleGodeMode();

        yield return new WaitForSeconds(0.5f);
        player.Windows.CloseOrQueueWindow(WindowType.BlackScreen);

        RenderSettings.fog = true;

        Camera.main.GetComponent<GlobalFog>().enabled = true;
        Camera.main.clearFlags = CameraClearFlags.Skybox;
        Camera.main.backgroundColor = baseColor;

        CameraMovement.instance.targetNotPlayer = false;

        CameraMovement.instance.GetComponent<Camera>().farClipPlane = 80f;

        CameraMovement.instance.targetTransform = null;

        BackgroundMusic.Instance.SetRandomMusic();

        // Ends the ride; entering ArrivedCar notifies the quest system on the authority.
        AuthSetState(ArrivedCarState);
    }

    #region Состояния

    private class EmptyTank : NewTerminalState<Q14CarTerminal>
    {
        public EmptyTank(Q14CarTerminal terminal)
            : base(terminal)
        { }

        public override string Id { get { return "EmptyTank"; } }

        public override void AuthPerformState(UID sender)
        {
            base.AuthPerformState(sender);

            // The car can be fuelled only once task S14Task2-3 is complete; until then every
            // interaction only shows the tank info popup.
            if (Terminal.Locator.QuestSystem.IsTaskCompleted("S14Car", "S14Task2-3"))
            {
                Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S14FuelTheCar"));
                Terminal.AuthSetState(Terminal.FilledTankState);
            }
            else
            {
                Terminal.ShowPopupViaRpc("Dialog:S14Car:GasolineTankInfo", 1.5f);
            }
        }
    }

    private class FilledTank : NewTerminalState<Q14CarTerminal>
    {
        public FilledTank(Q14CarTerminal terminal)
            : base(terminal)
        { }

        public override string Id { get { return "FilledTank"; } }

        public override void AuthPerformState(UID sender)
        {
            base.AuthPerformState(sender);

            Player player = Terminal.Locator.ObjectCreator.Get<Player>(sender);
            if (player == null)
                return;

            // Opens the car window for the interacting player and passes this terminal's UID to
            // it.
            player.Windows.OpenOrQueueWindow(WindowType.Q14CarTerminalWindow, Terminal.UID);
        }
    }

    private class RidingCar : NewTerminalState<Q14CarTerminal>
    {
        public RidingCar(Q14CarTerminal terminal)
            : base(terminal)
        { }

        public override string Id { get { return "RidingCar"; } }

        public override void AuthEnterState()
        {
            base.AuthEnterState();

            // Each passenger gets its own random point, because DestinationPoint is read again for
            // every command; each passenger's car window is also closed.
            foreach (var uid in Terminal.Passengers)
            {
                Terminal.SendCommand(new ChangeBuildingStateEnterPositionCmd
                {
                    Receiver = (uint)uid,
                    EnterPosition = Terminal.DestinationPoint
                });

                Terminal.SendCommand(new CloseWindowCmd { Receiver = (uint)uid, WindowType = WindowType.Q14CarTerminalWindow });
            }
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            
            // The Animator is taken from the terminal's parents.
            Terminal.GetComponentInParent<Animator>().SetTrigger("Start");

            //включаем лампочки красные
            foreach (var light in Terminal.lights)
                light.gameObject.SetActive(true);
            //и корпус убираем с рейкастов клик мышки
            Terminal.gameObject.layer = 0;


            // SetCameraToCarEtc itself skips players not owned here; god mode is set under the
            // same condition.
            foreach (var uid in Terminal.Passengers)
            {
                var player = Terminal.Locator.ObjectCreator.Get<Player>(uid);
                Terminal.SetCameraToCarEtc(player);
                if (player != null && player.HasAuthority)
                    player.SetGodMode(true);
            }

            Terminal.KartKiller.gameObject.SetActive(true);
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            
            // A state update does not replay the ride: it switches the killer object off and hides
            // every child renderer, leaving the car invisible.
            Terminal.KartKiller.gameObject.SetActive(false);

            var renderers = Terminal.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
                renderer.enabled = false;
        }

        public override void VisualExitState()
        {
            base.VisualExitState();

            Terminal.KartKiller.gameObject.SetActive(false);
        }
    }

    private class ArrivedCar : NewTerminalState<Q14CarTerminal>
    {
        public ArrivedCar(Q14CarTerminal terminal)
            : base(terminal)
        { }

        public override string Id { get { return "ArrivedCar"; } }

        public override void AuthEnterState()
        {
            base.AuthEnterState();
            Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S14RideTheCar"));
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();

            // Normalized time 1 shows the end pose of "Take 001" without playing the animation.
            Terminal.GetComponentInParent<Animator>().Play("Take 001", 0, 1f);

            //выключаем лампочки красные
            foreach (var light in Terminal.lights)
                light.gameObject.SetActive(false);

            foreach (var uid in Terminal.Passengers)
            {
                var player = Terminal.Locator.ObjectCreator.Get<Player>(uid);
                // Turns god mode off only for passengers owned by this client.
                if (player != null && player.HasAuthority)
                    player.SetGodMode(false);
            }
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();

            // A state update restores the same end pose and switches the lights off.
            Terminal.GetComponentInParent<Animator>().Play("Take 001", 0, 1f);

            foreach (var light in Terminal.lights)
                light.gameObject.SetActive(false);
        }
    }

    #endregion
}
