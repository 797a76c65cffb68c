/*
 * Near-death overlay that lets the player give up and shows how far the near-death state has run.
 * Button, state-change and input subscriptions are attached on the window's Opened event and
 * removed on Closed. When the player leaves NearDeath the window closes, and closing it while the
 * player is still near death authorizes death.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
  public class NearDeathWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
  {
    [SerializeField]
    private CustomSelectable m_GiveUpButton;

    [SerializeField]
    private Image m_ProgressBarFiller;

    private IWindow m_Window;

    private IWindow Window 
    {
      get
      {
        if (m_Window != null)
        {
          return m_Window;
        }
              
        return m_Window = GetComponent<IWindow>();
      }
    }

    private void Awake()
    {
      // Hides the object as soon as it wakes, so it shows only once something activates it.
      gameObject.SetActive(false);
    }

    protected override void OnInit()
    {
      Root.Init(MappingController);

      Window.Opened += OnWindowOpened;
      Window.Closed += OnWindowClosed;
    }

    protected override void OnUninit()
    {
      Window.Opened -= OnWindowOpened;
      Window.Closed -= OnWindowClosed;
    }

    private void OnWindowOpened()
    {
      m_GiveUpButton.Submited += OnGiveUpButtonSubmitted;
      Player.States.StateChanged += OnPlayerStateChanged;
      Root.RegisterMapping();
    }

    private void OnWindowClosed()
    {
      // Closing the window by any route while still in NearDeath has the same effect as the
      // give-up button.
      if (Player.States.CurrentState != null && Player.States.CurrentState == PlayerStateController.StateCode.NearDeath)
      {
        Player.States.AuthDeath();
      }

      m_GiveUpButton.Submited -= OnGiveUpButtonSubmitted;
      Player.States.StateChanged -= OnPlayerStateChanged;
      Root.UnregisterMapping();
    }

    private void OnResurrectButtonSubmitted(CustomSelectable obj)
    {
      Player.CmdResurrectSelf();
    }

    private void OnPlayerStateChanged(PlayerStateController.State from, PlayerStateController.State to)
    {
      // Any move out of NearDeath, such as a resurrection, closes the window, and that runs the
      // unsubscribing in OnWindowClosed.
      if (to != PlayerStateController.StateCode.NearDeath)
      {
        Window.Close();
      }
    }

    private void OnGiveUpButtonSubmitted(CustomSelectable obj)
    {
       Player.States.AuthDeath();
    }

    protected override void OnUpdate()
    {
      if (Player.States.CurrentState != PlayerStateController.StateCode.NearDeath)
      {
        return;
      }

      // The cast guards against a NearDeath state object that is not a NearDeathState.
      // NormalizedTime then drives the fill as given.
      var state = Player.States.CurrentState as PlayerStateController.NearDeathState;
      if (state == null)
      {
        return;
      }

      m_ProgressBarFiller.fillAmount = state.NormalizedTime;
    }

    protected override void WasSelected(CustomSelectable s)
    {
    }

    public KeyValueStorage.UID ObjectUID { get; private set; }

    void IObjectWindow.SetObjectUID(KeyValueStorage.UID objectUID)
    {
      ObjectUID = objectUID;
    }
  }
}
