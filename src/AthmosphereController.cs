/*
 * Drives the scene's lighting, fog, bloom, color lookup, wind, ambient sound, music and snow
 * particles from three inputs: the day-night clock, the current weather and the player's
 * environment. Init subscribes to phase and weather events and creates the snow and storm particle
 * systems, and SetPlayer subscribes to environment changes. Each of these events calls
 * UpdateState, which builds one AtmosphereState subclass and hands it to SetState. SetState
 * applies on/off switches, bloom, lookup and sound at once, while Update eases ambient, light and
 * fog values toward the state's targets every frame. Bloom and lookup defaults for outdoor states
 * are captured in Start.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System;
using BrandNewUI;
using System.Linq;

public class AthmosphereController : MonoBehaviour
{
    #region Serialized properties
    /// <summary>
    /// Its enabled flag follows the state's GlobalFogEnabled, and Update drives its start distance
    /// and height density.
    /// </summary>
    [SerializeField] private GlobalFog m_Fog; // Global fog of the day night cycle
    [SerializeField] private BloomOptimized m_Bloom; // Global bloom
    /// <summary>
    /// Not serialized; Awake looks it up on the same GameObject as m_Fog.
    /// </summary>
    private UnityStandardAssets.CinematicEffects.DepthOfField m_DepthOfField; // Depth of field
    [SerializeField] private GameObject m_MoonContainer;
    [SerializeField] private GameObject m_RimLightContainer;
    [SerializeField] private GameObject m_SunContainer;

    /// <summary>
    /// Fog color used only by PlayerSelectState.
    /// </summary>
    [SerializeField] private Color FogPlayerSelection;

    /// <summary>
    /// Ambient colors shared by PlayerSelectState and SpaceState.
    /// </summary>
    [Header("Selector ambient settings")]
    [SerializeField] private Color ambientSky;
    [SerializeField] private Color ambientGround;
    [SerializeField] private Color ambientEquator;

    [Header("Bunker ambient settings")]
    [SerializeField] private Color ambientSkyBunker;
    [SerializeField] private Color ambientGroundBunker;
    [SerializeField] private Color ambientEquatorBunker;

    [Header("Summer ambient settings")]
    [SerializeField] private Color ambientSkySummer;
    [SerializeField] private Color ambientGroundSummer;
    [SerializeField] private Color ambientEquatorSummer;

    [Header("Ambient color")]
    [SerializeField] private Color m_DawnAmbientSky;
    [SerializeField] private Color m_DawnAmbientEquator;
    [SerializeField] private Color m_DawnAmbientGround;
    [SerializeField] private Color m_DayAmbientSky;
    [SerializeField] private Color m_DayAmbientEquator;
    [SerializeField] private Color m_DayAmbientGround;
    [SerializeField] private Color m_DuskAmbientSky;
    [SerializeField] private Color m_DuskAmbientEquator;
    [SerializeField] private Color m_DuskAmbientGround;
    [SerializeField] private Color m_NightAmbientSky;
    [SerializeField] private Color m_NightAmbientEquator;
    [SerializeField] private Color m_NightAmbientGround;

    [Header("Sun light color")]
    [SerializeField] private Color m_DawnColor;
    [SerializeField] private Color m_DayColor;
    [SerializeField] private Color m_DuskColor;

    [Header("Sun rotation")]
    [SerializeField] private float m_LowAngle = 12f;
    [SerializeField] private float m_HighAngle = 40f;

    [Header("Rim light color")]
    [SerializeField] private Color m_RimDawnColor;
    [SerializeField] private Color m_RimDayColor;
    [SerializeField] private Color m_RimDuskColor;
    [SerializeField] private Color m_RimNightColor;

    [Header("Fog color")]
    [SerializeField] private Color m_DawnFogColor;
    [SerializeField] private Color m_DayFogColor;
    [SerializeField] private Color m_DuskFogColor;
    [SerializeField] private Color m_NightFogColor;

    [Header("Fog intensity")]
    [SerializeField] private AnimationCurve m_FullFogIntensity;
    [SerializeField] private float m_FogStartDistance;
    [SerializeField] private float m_FogEndDistance;

    [Header("Transition delta factor")]
    [SerializeField] private float m_TransitionDeltaFactor = 0.2f;

    [Header("Sun intensity")]
    [SerializeField] private AnimationCurve m_SunIntensity;

    [Header("Moon intensity")]
    [SerializeField] private AnimationCurve m_MoonIntensity;

    [Header("Moon start/end peak")]
    [SerializeField] private float m_MoonPeakStart = 0.2f;
    [SerializeField] private float m_MoonPeakEnd = 0.5f;
    [SerializeField] private float m_MoonPeakEnded = 0.7f;

    [Header("Light objects")]
    [SerializeField] private Light m_RimLight;
    [SerializeField] private Light m_SunLight;
    [SerializeField] private Light m_MoonLight;

    [Header("Summer")]
    [SerializeField] private Color m_SunSummerColor;

    [Header("Weather")]
    [SerializeField] private Transform m_FxRoot;

    [SerializeField] private ParticleSystem m_SnowPrefab;
    /// <summary>
    /// Snow emission rateOverTime maximum when no blizzard (regular) and during a blizzard (storm).
    /// </summary>
    [SerializeField] private float m_SnowEmissionRegular = 800;
    [SerializeField] private float m_SnowEmissionStorm = 2000;

    [SerializeField] private ParticleSystem m_WinterStormPrefab;

    /// <summary>
    /// Target start distances for m_Fog; Update eases toward one of them at a rate set by
    /// m_GlobalFogDistanceSpeed.
    /// </summary>
    [SerializeField] private float m_GlobalFogDistanceRegular;
    [SerializeField] private float m_GlobalFogDistanceStorm;

    [SerializeField] private float m_GlobalFogDistanceSpeed;
    [SerializeField] private float m_GlobalFogHeightDensity;

    /// <summary>
    /// Wind vector length used for the _StaticWind shader global and the particle forces, chosen by
    /// whether the weather is a blizzard.
    /// </summary>
    [SerializeField] private float m_WindValueDefault;
    [SerializeField] private float m_WindValueStorm;
    #endregion



    /// <summary>
    /// Set in Init; the DayNightControl and WeatherController properties read through it, so they
    /// fail before Init runs.
    /// </summary>
    private GameServiceLocator m_Locator;

    private ParticleSystem m_Snow;
    private ParticleSystem m_WinterStorm;

    private int _staticWindPowerParamId;

    /// <summary>
    /// Peak rim light intensity, taken from the scene setting in Awake; Update fades the rim light
    /// from and back to zero around it.
    /// </summary>
    private float m_RimlightInitialIntensity;

    private void Awake()
    {
        // Read before any state touches the rim light, so it holds the value configured on the
        // component.
        m_RimlightInitialIntensity = m_RimLight.intensity;
        // The ID is cached so Update can set the global wind vector each frame without a string
        // lookup.
        _staticWindPowerParamId = Shader.PropertyToID("_StaticWind");
        // Update sets this component's enabled flag every frame, so the fog's GameObject must
        // carry a DepthOfField component.
        m_DepthOfField = m_Fog.GetComponent<UnityStandardAssets.CinematicEffects.DepthOfField>();
    }

    public void Init(GameServiceLocator locator)
    {
        m_Locator = locator;
        // Both handlers ignore the event argument and are anonymous lambdas that are not stored,
        // so OnDestroy removes only the player handler.
        m_Locator.DayNightControl.PhaseEvent += _ => UpdateState();
        m_Locator.WeatherController.WeatherChanged += _ => UpdateWeather();

        m_Snow = Instantiate(m_SnowPrefab);
        m_Snow.transform.parent = m_FxRoot;
        // forceOverLifetime returns a module handle; setting properties on this local copy changes
        // the particle system itself.
        var module = m_Snow.forceOverLifetime;
        module.enabled = true;
        // Constant curves of 1 on x and z with multipliers of 0 mean no force at first; Update
        // then sets the force purely through xMultiplier and zMultiplier. The y curve of 0 keeps
        // the force horizontal.
        module.x = new ParticleSystem.MinMaxCurve(1);
        module.y = new ParticleSystem.MinMaxCurve(0);
        module.z = new ParticleSystem.MinMaxCurve(1);
        module.xMultiplier = 0;
        module.zMultiplier = 0;
        // World space keeps the wind direction fixed in the world rather than rotating with
        // m_FxRoot.
        module.space = ParticleSystemSimulationSpace.World;

        // The storm system is set up the same way so Update can push both with the same wind.
        m_WinterStorm = Instantiate(m_WinterStormPrefab);
        m_WinterStorm.transform.parent = m_FxRoot;
        module = m_WinterStorm.forceOverLifetime;
        module.enabled = true;
        module.x = new ParticleSystem.MinMaxCurve(1);
        module.y = new ParticleSystem.MinMaxCurve(0);
        module.z = new ParticleSystem.MinMaxCurve(1);
        module.xMultiplier = 0;
        module.zMultiplier = 0;
        module.space = ParticleSystemSimulationSpace.World;

        // m_Player is still null unless SetPlayer ran first, so the first state is usually
        // PlayerSelectState.
        UpdateState();
    }

    #region Player side functions

    public void SetPlayer(Player player)
    {
        // From here on UpdateState chooses the state from the player's Environment instead of
        // PlayerSelectState.
        m_Player = player;
        m_Player.OnPlayerEnvironmentChange += OnPlayerEnviromentChanged;
        // Applies the state for the player's current environment at once rather than waiting for
        // the next change event.
        UpdateState();
    }

    private void OnDestroy()
    {
        if(m_Player != null)
        {
            m_Player.OnPlayerEnvironmentChange -= OnPlayerEnviromentChanged;
        }
    }

    /// <summary>
    /// Both environments are ignored; UpdateState reads m_Player.Environment directly.
    /// </summary>
    private void OnPlayerEnviromentChanged(PlayerEnv prevEnv, PlayerEnv newEnv)
    {
        UpdateState();
    }

    #endregion

    #region Update state method

    /// <summary>
    /// Builds a new state object on every call, even when the environment has not changed. Each day
    /// phase event therefore runs the old state's Off and the new state's On. Outside, that calls
    /// PlayRandomMusic again and picks the "day" or "night" ambient loop for the new phase.
    /// </summary>
    private void UpdateState()
    {
        if (m_Player == null)
        {
            SetState(new PlayerSelectState(this));
            return;
        }
        switch (m_Player.Environment)
        {
            case PlayerEnv.Outside:
                SetState(new NormalState(this));
                break;
            case PlayerEnv.Bunker:
                SetState(new BunkerState(this));
                break;
            case PlayerEnv.Hub:
                SetState(new HubState(this));
                break;
            case PlayerEnv.Summer:
                SetState(new SummerState(this));
                break;
            case PlayerEnv.Space:
                SetState(new SpaceState(this));
                break;
            case PlayerEnv.Hawaii:
                SetState(new HawaiiState(this));
                break;
            // An unlisted environment only logs; the previous state stays active.
            default:
                Debug.LogError("Unknown player environment: " + m_Player.Environment);
                break;
        }
    }

    #endregion

    #region Monobehaviour

    /// <summary>
    /// Snapshots the bloom settings as the scene left them. OutsideState subclasses return these
    /// values, so the snapshot must be taken before a special state overwrites the component.
    /// </summary>
    void Start() 
    {
        if (m_Bloom != null)
        {
            m_DefaultBloomBlurIterations = m_Bloom.blurIterations;
            m_DefaultBloomBlurSize = m_Bloom.blurSize;
            m_DefaultBloomIntensity = m_Bloom.intensity;
            m_DefaultBloomThreshold = m_Bloom.threshold;
        }
        else
        {
            Debug.LogWarning("'BloomOptimized' image effect is null");
        }

        // The Lookup getter finds the component on the camera on first use; when none exists the
        // lookup defaults stay at their zero values.
        if (Lookup != null)
        {
            m_DefaultLookupBlack = Lookup.Black;
            m_DefaultLookupAmount = Lookup.Amount;
        }
    }

    #endregion

    /// <summary>
    /// Valid only after Init has set m_Locator.
    /// </summary>
    private DayNightControl DayNightControl { get { return m_Locator.DayNightControl; } }
    private WeatherController WeatherController { get { return m_Locator.WeatherController; } }

    private Colorful.DynamicLookup m_Lookup;
    /// <summary>
    /// Looked up on the CameraMovement instance on first access and then cached; the Noise and
    /// Vintage getters below do the same.
    /// </summary>
    private Colorful.DynamicLookup Lookup { get { return m_Lookup ?? (m_Lookup = BrandNewUI.CameraMovement.instance.GetComponent<Colorful.DynamicLookup>()); } }
    private Colorful.Noise m_Noise;
    private Colorful.Noise Noise { get { return m_Noise ?? (m_Noise = BrandNewUI.CameraMovement.instance.GetComponent<Colorful.Noise>()); } }
    private Colorful.VintageFast m_Vintage;
    private Colorful.VintageFast Vintage
    {
        get
        {
            if (m_Vintage == null)
            {
                // The camera can carry several VintageFast components; only the first whose filter
                // is Earlybird is taken and cached.
                m_Vintage = BrandNewUI.CameraMovement.instance.GetComponents<Colorful.VintageFast>().FirstOrDefault(v => v.Filter == Colorful.Vintage.InstragramFilter.Earlybird);
            }
            return m_Vintage;
        }
    }

    private WindZone m_WindZone;
    private WindZone WindZone{ get { return m_WindZone ?? (m_WindZone = FindObjectOfType<WindZone>()); } }

    private DayPhase CurrentPhase { get { return DayNightControl.CurrentPhase; } }

    /// <summary>
    /// Used for debug display: the state's class name followed by its ToString dump of current
    /// target values.
    /// </summary>
    public string DebugInfo { 
        get {
            if (m_CurrentState == null)
            {
                return "No current state";
            }
            return string.Format("{0}\n{1}", m_CurrentState.GetType().Name, m_CurrentState.ToString());
        }
    }

    /// <summary>
    /// Fraction of the whole cycle elapsed. For example, a cycle time of 30 in a 120-long cycle
    /// gives 0.25.
    /// </summary>
    private float DayScale { get { return DayNightControl.CurrentCycleTime / DayNightControl.DayCycleLength; } }

    /// <summary>
    /// Daylight progress: 0 at dawn start and 1 at night start. With dawn at 0, night at 90 and a
    /// current time of 45 this gives 0.5. During night the value goes past 1, reaching 1.33 at time
    /// 120 in a 120-long cycle.
    /// </summary>
    private float CycleTime
    {
        get
        {
            return (DayNightControl.CurrentCycleTime - DayNightControl.GetPhaseStartTime(DayPhase.Dawn)) / (DayNightControl.GetPhaseStartTime(DayPhase.Night) - DayNightControl.GetPhaseStartTime(DayPhase.Dawn));
        }
    }

    /// <summary>
    /// Night progress: with night starting at 90 in a 120-long cycle, a time of 105 gives (105 -
    /// 90) / 30 = 0.5. Before night starts the value is negative.
    /// </summary>
    private float NightTime
    {
        get
        {
            return (DayNightControl.CurrentCycleTime - DayNightControl.GetPhaseStartTime(DayPhase.Night)) / (DayNightControl.DayCycleLength - DayNightControl.GetPhaseStartTime(DayPhase.Night));
        }
    }

    /// <summary>
    /// Only builds the exception; the phase lookups below throw it from their default branches.
    /// </summary>
    private Exception UnknownDayPhase(DayPhase phase)
    {
        return new ArgumentException(String.Format("Invalid DayPhase of {0}", phase));
    }

    /// <summary>
    /// Night maps to black, so Update fades the sun color to black after dusk.
    /// </summary>
    private Color GetPhaseSunColor(DayPhase phase)
    {
        switch (phase)
        {
            case DayPhase.Dawn: return m_DawnColor;
            case DayPhase.Day: return m_DayColor;
            case DayPhase.Dusk: return m_DuskColor;
            case DayPhase.Night: return Color.black;
            default: throw UnknownDayPhase(phase);
        }
    }

    /// <summary>
    /// Dawn, day and dusk all sample the same curve over CycleTime, so the curve alone shapes sun
    /// strength across daylight.
    /// </summary>
    private float GetPhaseSunIntensity(DayPhase phase)
    {
        switch (phase)
        {
            case DayPhase.Dawn: return m_SunIntensity.Evaluate(CycleTime);
            case DayPhase.Day: return m_SunIntensity.Evaluate(CycleTime);
            case DayPhase.Dusk: return m_SunIntensity.Evaluate(CycleTime); 
            case DayPhase.Night: return 0;
            default: throw UnknownDayPhase(phase);
        }
    }

    /// <summary>
    /// The moon is lit only at night, following its curve from night start (NightTime 0) to the end
    /// of the cycle (NightTime 1).
    /// </summary>
    private float GetPhaseMoonIntensity(DayPhase phase)
    {
        switch (phase)
        {
            case DayPhase.Dawn: return 0;
            case DayPhase.Day: return 0;
            case DayPhase.Dusk: return 0;
            case DayPhase.Night: return m_MoonIntensity.Evaluate(NightTime);
            default: throw UnknownDayPhase(phase);
        }
    }

    /// <summary>
    /// Fixed per-phase fog color; Update eases RenderSettings.fogColor toward it.
    /// </summary>
    private Color GetPhaseFogColor(DayPhase phase)
    {
        switch (phase)
        {
            case DayPhase.Dawn: return m_DawnFogColor;
            case DayPhase.Day: return m_DayFogColor;
            case DayPhase.Dusk: return m_DuskFogColor;
            case DayPhase.Night: return m_NightFogColor;
            default: throw UnknownDayPhase(phase);
        }
    }

    /// <summary>
    /// Rim light target color per phase, eased toward by Update.
    /// </summary>
    private Color GetPhaseRimColor(DayPhase phase)
    {
        switch (phase)
        {
            case DayPhase.Dawn: return m_RimDawnColor;
            case DayPhase.Day: return m_RimDayColor;
            case DayPhase.Dusk: return m_RimDuskColor;
            case DayPhase.Night: return m_RimNightColor;
            default: throw UnknownDayPhase(phase);
        }
    }

    /// <summary>
    /// This and the two lookups below give the outdoor per-phase ambient gradient used by
    /// OutsideState.
    /// </summary>
    private Color GetAmbientSkyColor(DayPhase phase)
    {
        switch (phase)
        {
            case DayPhase.Dawn: return m_DawnAmbientSky;
            case DayPhase.Day: return m_DayAmbientSky;
            case DayPhase.Dusk: return m_DuskAmbientSky;
            case DayPhase.Night: return m_NightAmbientSky;
            default: throw UnknownDayPhase(phase);
        }
    }

    private Color GetAmbientEquatorColor(DayPhase phase)
    {
        switch (phase)
        {
            case DayPhase.Dawn: return m_DawnAmbientEquator;
            case DayPhase.Day: return m_DayAmbientEquator;
            case DayPhase.Dusk: return m_DuskAmbientEquator;
            case DayPhase.Night: return m_NightAmbientEquator;
            default: throw UnknownDayPhase(phase);
        }
    }

    private Color GetAmbientGroundColor(DayPhase phase)
    {
        switch (phase)
        {
            case DayPhase.Dawn: return m_DawnAmbientGround;
            case DayPhase.Day: return m_DayAmbientGround;
            case DayPhase.Dusk: return m_DuskAmbientGround;
            case DayPhase.Night: return m_NightAmbientGround;
            default: throw UnknownDayPhase(phase);
        }
    }

    /// <summary>
    /// A state gives target values only. SetState applies the on/off flags, bloom, lookup and sound
    /// once on entry, while Update reads colors, intensities, rotations and fog each frame. Getters
    /// can therefore depend on the clock and are evaluated many times. On and Off are hooks for
    /// side effects such as music and camera settings.
    /// </summary>
    private abstract class AtmosphereState {
        protected readonly AthmosphereController Controller;

        public AtmosphereState(AthmosphereController lightingController)
        {
            Controller = lightingController;
        }

        public virtual void On() { }
        public virtual void Off() { }

        public abstract bool MoonEnabled { get; }
        public abstract bool SunEnabled { get; }
        /// <summary>
        /// Null means no ambient loop; SetState records this value on entry and stops that loop on
        /// the next switch.
        /// </summary>
        public virtual string AmbientSound { get { return null; } }
        public abstract bool RimLightEnabled { get; }
        public abstract bool GlobalFogEnabled { get; }

        public abstract Color SkyColor { get; }
        public abstract Color EquatorColor { get; }
        public abstract Color GroundColor { get; }
        public abstract Color SunColor { get; }
        public abstract float SunIntensity { get; }
        public abstract Quaternion SunRotation { get; }
        public abstract Quaternion MoonRotation { get; }
        public abstract float MoonIntensity { get; }
        public abstract Color RimColor { get; }
        public virtual bool DepthOfFieldEnabled { get { return false; } }
        public abstract bool FogEnabled { get; }
        public abstract Color FogColor { get; }
        public abstract float FogDensity { get; }
        /// <summary>
        /// Per-second limit for each eased value. At 0.2, a full black-to-white color change
        /// (distance about 1.73) takes about 8.7 seconds.
        /// </summary>
        public virtual float TransitionDeltaFactor { get { return Controller.m_TransitionDeltaFactor; } }
        public abstract float BloomThreshold { get; }
        public abstract float BloomIntensity { get; }
        public abstract float BloomBlurSize { get; }
        public abstract int BloomIterations { get; }
        public abstract Color LookupBlack { get; }
        public abstract float LookupAmount { get; }

        /// <summary>
        /// Reads every getter, so for outdoor states the values reflect the clock at the time of
        /// the call. MoonRotation and DepthOfFieldEnabled are not listed.
        /// </summary>
        public override string ToString()
        {
            var str = string.Empty;
            str += "Moon enabled: " + MoonEnabled + "\n";
            str += "Sun enabled: " + SunEnabled + "\n";
            str += "Rim light enabled: " + RimLightEnabled + "\n";
            str += "Global fog enabled: " + GlobalFogEnabled + "\n";
            str += "Sky color: " + SkyColor + "\n";
            str += "Equator color: " + EquatorColor + "\n";
            str += "Ground color: " + GroundColor + "\n";
            str += "Sun color: " + SunColor + "\n";
            str += "Sun intensity: " + SunIntensity + "\n";
            str += "Sun rotation: " + SunRotation + "\n";
            str += "Moon intensity: " + MoonIntensity + "\n";
            str += "Rim color: " + RimColor + "\n";
            str += "Fog enabled: " + FogEnabled + "\n";
            str += "Fog color: " + FogColor + "\n";
            str += "Fog density: " + FogDensity + "\n";
            str += "Bloom threshold: " + BloomThreshold + "\n";
            str += "Bloom intensity: " + BloomIntensity + "\n";
            str += "Bloom blur size: " + BloomBlurSize + "\n";
            str += "Bloom iterations: " + BloomIterations + "\n";
            str += "Lookup black: " + LookupBlack+"\n";
            str += "Lookup amount: " + LookupAmount + "\n";
            str += "Ambient sound: " + AmbientSound + "\n";
            str += "Blocks winter storm: " + BlocksWeather + "\n";
            return str;
        }

        /// <summary>
        /// True disables both snow systems and the blizzard sound in UpdateWeather.
        /// </summary>
        public abstract bool BlocksWeather { get; }
    }

    /// <summary>
    /// Shared base for outdoor-style states. It supplies phase-driven ambient and rim colors, the
    /// sun and moon path, and the bloom and lookup values captured in Start. Subclasses decide
    /// which lights and fog are on.
    /// </summary>
    private abstract class OutsideState : AtmosphereState
    {
        public OutsideState(AthmosphereController lightingController) : base(lightingController)
        { }

        public override Color SkyColor
        {
            get { return Controller.GetAmbientSkyColor(Controller.CurrentPhase); }
        }

        public override Color EquatorColor
        {
            get { return Controller.GetAmbientEquatorColor(Controller.CurrentPhase); }
        }

        public override Color GroundColor
        {
            get { return Controller.GetAmbientGroundColor(Controller.CurrentPhase); }
        }

        /// <summary>
        /// White at full intensity is the outdoor default; NormalState replaces both with the phase
        /// lookups.
        /// </summary>
        public override Color SunColor
        {
            get { return Color.white; }
        }

        public override float SunIntensity
        {
            get { return 1; }
        }

        /// <summary>
        /// Pitch follows a triangle that peaks at mid-daylight. CycleTime 0 gives t = 0 and pitch
        /// 12, 0.5 gives t = 1 and pitch 40, and 1 gives pitch 12 again. Yaw sweeps from -90 to 90.
        /// Mathf.Lerp clamps t, so at night (CycleTime 1.2) t becomes -0.4, clamped to 0, giving
        /// pitch 12 and yaw 90.
        /// </summary>
        public override Quaternion SunRotation
        {
            get {
                float t = 1f - Mathf.Abs((Controller.CycleTime - 0.5f) / 0.5f);
                float x = Mathf.Lerp(Controller.m_LowAngle, Controller.m_HighAngle, t);
                float y = Mathf.Lerp(-90, 90, Controller.CycleTime);
                return Quaternion.Euler(x, y, 0);
            }
        }

        /// <summary>
        /// At night t is CycleTime - 0.5. With dawn at 0, night at 90 and length 120, night start
        /// gives t = 0.5 (pitch 26, yaw 0) and cycle end gives t = 0.83 (pitch about 35.3, yaw 60).
        /// Outside night t is fixed at that end-of-cycle value, so the moon holds its last night
        /// pose through daylight.
        /// </summary>
        public override Quaternion MoonRotation
        {
            get
            {
                float t = Controller.CycleTime - 0.5f;

                if (Controller.CurrentPhase != DayPhase.Night)
                {
                    DayNightControl control = Controller.DayNightControl;
                    t = (control.DayCycleLength - control.GetPhaseStartTime(DayPhase.Dawn)) / (control.GetPhaseStartTime(DayPhase.Night) - control.GetPhaseStartTime(DayPhase.Dawn));
                    t -= 0.5f;
                }
                float x = Mathf.Lerp(Controller.m_LowAngle, Controller.m_HighAngle, t);
                float y = Mathf.Lerp(-90, 90, t);
                return Quaternion.Euler(x, y, 0);
            }
        }

        /// <summary>
        /// Zero unless a subclass overrides it; SpaceState keeps this, so its enabled moon fades to
        /// darkness.
        /// </summary>
        public override float MoonIntensity
        {
            get { return 0f; }
        }

        public override Color RimColor
        {
            get { return Controller.GetPhaseRimColor(Controller.CurrentPhase); }
        }

        /// <summary>
        /// This and the getters down to LookupAmount return the values captured in Start, restoring
        /// the scene's configured look after a special state.
        /// </summary>
        public override float BloomBlurSize
        {
            get { return Controller.m_DefaultBloomBlurSize; }
        }

        public override float BloomIntensity
        {
            get { return Controller.m_DefaultBloomIntensity; }
        }

        public override int BloomIterations
        {
            get { return Controller.m_DefaultBloomBlurIterations; }
        }

        public override float BloomThreshold
        {
            get { return Controller.m_DefaultBloomThreshold; }
        }

        public override Color LookupBlack
        {
            get { return Controller.m_DefaultLookupBlack; }
        }

        public override float LookupAmount
        {
            get { return Controller.m_DefaultLookupAmount; }
        }

        /// <summary>
        /// Outdoor states turn depth of field on by default; SpaceState turns it off.
        /// </summary>
        public override bool DepthOfFieldEnabled
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// The full day-night outdoors state. It is the only state whose BlocksWeather is false, so
    /// snow and blizzards appear only here.
    /// </summary>
    private class NormalState : OutsideState
    {
        public NormalState(AthmosphereController lightingController) : base(lightingController)
        {}

        public override bool SunEnabled
        {
            get { return true; }
        }

        public override bool MoonEnabled
        {
            get { return true; }
        }

        public override bool RimLightEnabled
        {
            get { return true; }
        }

        public override bool GlobalFogEnabled
        {
            get { return true; }
        }

        public override void On()
        {
            base.On();
            // Runs on every phase change while outside, because UpdateState rebuilds the state
            // each time.
            BackgroundMusic.Instance.PlayRandomMusic();
        }

        public override string AmbientSound
        {
            get
            {
                // SetState reads this once on entry. Phase events rebuild the state, so the loop
                // switches between "night" and "day", with dawn and dusk counting as "day".
                return Controller.DayNightControl.CurrentPhase == DayPhase.Night ? "night" : "day";
            }
        }

        public override Color SunColor
        {
            get { return Controller.GetPhaseSunColor(Controller.CurrentPhase); }
        }

        public override float SunIntensity
        {
            get { return Controller.GetPhaseSunIntensity(Controller.CurrentPhase); }
        }

        public override float MoonIntensity
        {
            get { return Controller.GetPhaseMoonIntensity(Controller.CurrentPhase); }
        }

        public override bool FogEnabled
        {
            get { return true; }
        }

        public override Color FogColor
        {
            get { return Controller.GetPhaseFogColor(Controller.CurrentPhase); }
        }

        /// <summary>
        /// Uses DayScale over the whole cycle, so the fog curve also covers the night part, unlike
        /// the sun curve.
        /// </summary>
        public override float FogDensity {
            get { return Controller.m_FullFogIntensity.Evaluate(Controller.DayScale); }
        }

        public override bool BlocksWeather
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Base for enclosed or themed places: no fog, fixed bloom and lookup values instead of the
    /// scene defaults, and weather always blocked.
    /// </summary>
    private abstract class SpecialState : AtmosphereState
    {
        public SpecialState(AthmosphereController lightingController) : base(lightingController)
        {}

        public override bool GlobalFogEnabled
        {
            get { return false; }
        }

        public override bool FogEnabled
        {
            get { return false; }
        }

        public override Color FogColor
        {
            get { return Color.black; }
        }

        public override float FogDensity
        {
            get { return 0; }
        }

        public override float BloomIntensity
        {
            get { return 0.3f; }
        }

        public override float BloomBlurSize
        {
            get { return 5.5f; }
        }

        public override int BloomIterations
        {
            get { return 4; }
        }

        public override float BloomThreshold
        {
            get { return 0.01f; }
        }

        /// <summary>
        /// A fixed lookup black color applied by SetState on entry for every special state.
        /// </summary>
        public override Color LookupBlack
        {
            get { return new Color(.2235294f, .02352941f, .24313726f); }
        }

        public override float LookupAmount
        {
            get { return 0.762f; }
        }

        public override bool BlocksWeather
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// No sun, moon or rim light, with bunker ambient colors. Off sends music back to track 0,
    /// which HubState and BunkerState inherit.
    /// </summary>
    private abstract class UndergroundState : SpecialState
    {
        public UndergroundState(AthmosphereController lightingController) : base(lightingController)
        { }

        public override void Off()
        {
            BackgroundMusic.Instance.PlayMusic(0);
        }

        public override bool MoonEnabled
        {
            get { return false; }
        }

        public override bool SunEnabled
        {
            get { return false; }
        }

        public override bool RimLightEnabled
        {
            get { return false; }
        }

        public override Color SkyColor
        {
            get { return Controller.ambientSkyBunker; }
        }

        public override Color EquatorColor
        {
            get { return Controller.ambientEquatorBunker; }
        }

        public override Color GroundColor
        {
            get { return Controller.ambientGroundBunker; }
        }

        public override Color SunColor
        {
            get { return Color.black; }
        }

        public override float SunIntensity
        {
            get { return 0f; }
        }

        /// <summary>
        /// These rotations are never applied, because Update reads them only when the sun or moon
        /// is enabled.
        /// </summary>
        public override Quaternion SunRotation
        {
            get { return Quaternion.identity; }
        }

        public override Quaternion MoonRotation
        {
            get { return Quaternion.identity; }
        }

        public override float MoonIntensity
        {
            get { return 0f; }
        }

        public override Color RimColor
        {
            get { return Color.black; }
        }

        /// <summary>
        /// Ten per second instead of the default 0.2, so a full color change takes about 0.17
        /// seconds rather than 8.7.
        /// </summary>
        public override float TransitionDeltaFactor
        {
            get { return 10; }
        }
    }
    
    private class BunkerState : UndergroundState
    {
        public BunkerState(AthmosphereController lightingController) : base(lightingController)
        { }

        public override void On()
        {
            // Replaces UndergroundState's On, which is empty, so nothing is skipped.
            BackgroundMusic.Instance.PlayBunkerMusic(0);
        }
    }

    private class HubState : UndergroundState
    {
        public HubState(AthmosphereController lightingController) : base(lightingController)
        { }

        public override void On()
        {
            // Leaving the hub through the inherited Off restarts music track 0.
            BackgroundMusic.Instance.StopMusic();
        }
    }

    private class SummerState : SpecialState
    {
        /// <summary>
        /// Holds the same controller as Controller; Off uses it to reach the player's FX root.
        /// </summary>
        private AthmosphereController ac;
        public SummerState(AthmosphereController lightingController) : base(lightingController)
        {
            ac = lightingController;
        }


        public override void Off()
        {
            // Turns off the camera's vintage and noise filters that On enabled. The Vintage getter
            // must have found an Earlybird component.
            Controller.Vintage.enabled = false;
            Controller.Noise.enabled = false;

            BackgroundSound.instance.StopAmbient("SummerAmbient", false, 1.5f);
            BackgroundMusic.Instance.PlayMusic(0);

            // Iterating a Transform goes over its direct children. Destroy takes effect at the end
            // of the frame, so removing them inside the loop does not break it.
            foreach (Transform item in ac.m_Player.FXRoot)
            {
                Destroy(item.gameObject);
            }

            
        }

        /// <summary>
        /// The ambient loop here is started directly rather than through AmbientSound, so SetState
        /// does not stop it; Off stops it instead.
        /// </summary>
        public override void On()
        {
            Controller.Vintage.enabled = true;
            Controller.Noise.enabled = true;
            BackgroundMusic.Instance.StopMusic();
            BackgroundSound.instance.PlayAmbient("SummerAmbient", false, 1.5f);
        }

        public override bool MoonEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// The sun stays on, so Update also turns DayNightControl's transform to this state's fixed
        /// SunRotation.
        /// </summary>
        public override bool SunEnabled
        {
            get { return true; }
        }

        public override bool RimLightEnabled
        {
            get { return false; }
        }

        public override Color SkyColor
        {
            get { return Controller.ambientSkySummer; }
        }

        public override Color EquatorColor
        {
            get { return Controller.ambientEquatorSummer; }
        }

        public override Color GroundColor
        {
            get { return Controller.ambientGroundSummer; }
        }

        public override Color SunColor
        {
            get { return Controller.m_SunSummerColor; }
        }

        public override float SunIntensity
        {
            get { return 0.92f; }
        }

        /// <summary>
        /// Pitch 88 points the sun almost straight down, independent of the clock.
        /// </summary>
        public override Quaternion SunRotation
        {
            get { return Quaternion.Euler(88, 0, 0); }
        }

        public override Quaternion MoonRotation
        {
            get { return Quaternion.identity; }
        }

        public override float MoonIntensity
        {
            get { return 0; }
        }

        public override Color RimColor
        {
            get { return Color.black; }
        }
    }

    /// <summary>
    /// An outdoor variant that keeps the clock-driven sun, moon and rim light but uses the selector
    /// ambient colors, no fog, no depth of field and blocked weather.
    /// </summary>
    private class SpaceState : OutsideState
    {
        public override bool DepthOfFieldEnabled
        {
            get
            {
                return false;
            }
        }

        public override void Off()
        {
            // Resets the main camera's far clip to 80 on leaving; On raises it to 3000 while this
            // state is active.
            Camera.main.farClipPlane = 80;
        }

        public override void On()
        {
            Camera.main.farClipPlane = 3000;
        }
        public SpaceState(AthmosphereController lightingController) : base(lightingController)
        { }


        public override bool MoonEnabled
        {
            get { return true; }
        }

        public override bool SunEnabled
        {
            get { return true; }
        }

        public override bool RimLightEnabled
        {
            get { return true; }
        }

        public override bool GlobalFogEnabled
        {
            get { return false; }
        }


        public override Color SkyColor
        {
            get { return Controller.ambientSky; }
        }

        public override Color EquatorColor
        {
            get { return Controller.ambientEquator; }
        }

        public override Color GroundColor
        {
            get { return Controller.ambientGround; }
        }

        public override bool FogEnabled
        {
            get { return false; }
        }

        public override Color FogColor
        {
            get { return Color.black; }
        }

        public override float FogDensity
        {
            get { return 0; }
        }
        public override bool BlocksWeather
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Used whenever no player is set. No sun, moon or rim light, the selector ambient colors, and
    /// a fixed fog color and density. On and Off switch the scene reflection intensity.
    /// </summary>
    private class PlayerSelectState : OutsideState
    {
        public PlayerSelectState(AthmosphereController lightingController) : base(lightingController)
        { }

        public override void Off()
        {
            RenderSettings.reflectionIntensity = 0.492f;
        }
        public override void On()
        {
            RenderSettings.reflectionIntensity = 0.695f;
        }


        public override bool SunEnabled
        {
            get { return false; }
        }

        public override bool MoonEnabled
        {
            get { return false; }
        }

        public override bool RimLightEnabled
        {
            get { return false; }
        }

        public override bool GlobalFogEnabled
        {
            // With global fog on, Update still reads the weather to choose m_Fog's start distance,
            // even though snow is blocked.
            get { return true; }
        }


        public override Color SkyColor
        {
            get { return Controller.ambientSky; }
        }

        public override Color EquatorColor
        {
            get { return Controller.ambientEquator; }
        }

        public override Color GroundColor
        {
            get { return Controller.ambientGround; }
        }

        public override bool FogEnabled
        {
            get { return true; }
        }

        public override Color FogColor
        {
            get { return Controller.FogPlayerSelection; }
        }

        public override float FogDensity
        {
            get { return 0.03f; }
        }
        public override bool BlocksWeather
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Shares SummerState's ambient and sun colors, but its sun is off. Its own ambient loop is
    /// started and stopped in On and Off.
    /// </summary>
    private class HawaiiState : SpecialState
    {
        private AthmosphereController ac;
        public HawaiiState(AthmosphereController lightingController) : base(lightingController)
        {
            ac = lightingController;
        }

        public override void On()
        {
            BackgroundMusic.Instance.StopMusic();
            BackgroundSound.instance.PlayAmbient("HawaiiAmbient", true, 1.5f);
        }

        public override void Off()
        {
            BackgroundSound.instance.StopAmbient("HawaiiAmbient", true, 1.5f);
            BackgroundMusic.Instance.PlayMusic(0);
        }

        public override bool MoonEnabled
        {
            get { return false; }
        }

        public override bool SunEnabled
        {
            get { return false; }
        }

        public override bool RimLightEnabled
        {
            get { return false; }
        }

        public override Color SkyColor
        {
            get { return Controller.ambientSkySummer; }
        }

        public override Color EquatorColor
        {
            get { return Controller.ambientEquatorSummer; }
        }

        public override Color GroundColor
        {
            get { return Controller.ambientGroundSummer; }
        }

        public override Color SunColor
        {
            get { return Controller.m_SunSummerColor; }
        }

        public override float SunIntensity
        {
            get { return 0.92f; }
        }

        public override Quaternion SunRotation
        {
            get { return Quaternion.Euler(88, 0, 0); }
        }

        public override Quaternion MoonRotation
        {
            get { return Quaternion.identity; }
        }

        public override float MoonIntensity
        {
            get { return 0; }
        }

        public override Color RimColor
        {
            get { return Color.black; }
        }
    }

    /// <summary>
    /// Null only before the first SetState; Update does nothing while it is null.
    /// </summary>
    private AtmosphereState m_CurrentState = null;
    /// <summary>
    /// The loop that SetState started for the current state, so exactly that loop is stopped on the
    /// next switch even if AmbientSound would now return something else.
    /// </summary>
    private string m_CurrentAmbientSound = null;

    /// <summary>
    /// Order of steps: stop the outgoing loop, call Off, swap the state, apply switches, bloom and
    /// lookup, start the new loop, refresh weather, call On, and on the very first call snap the
    /// eased values. Later switches leave colors and intensities where they are for Update to ease.
    /// </summary>
    private void SetState(AtmosphereState state)
    {
        // True only the first time; from then on, values continue from whatever the previous state
        // left.
        bool initial = m_CurrentState == null;
        if (m_CurrentState != null)
        {
            // The ambient sound recorded when the outgoing state started is stopped here. This is
            // what stops "day" or "night" when leaving the outdoors.
            if (!string.IsNullOrEmpty(m_CurrentAmbientSound))
            {
                BackgroundSound.instance.StopAmbient(m_CurrentAmbientSound, true, 1.5f);
            }
            // Runs before the new state's settings are applied, so an Off that resets shared
            // settings cannot undo what the new state sets.
            m_CurrentState.Off();
        }
        m_CurrentState = state;

        // Disabling a container hides that light at once; Update also stops updating that light
        // while the flag is false.
        m_MoonContainer.SetActive(m_CurrentState.MoonEnabled);
        m_SunContainer.SetActive(m_CurrentState.SunEnabled);
        m_RimLightContainer.SetActive(m_CurrentState.RimLightEnabled);
        m_Fog.enabled = m_CurrentState.GlobalFogEnabled;
        RenderSettings.fog = m_CurrentState.FogEnabled;
        m_Bloom.threshold = m_CurrentState.BloomThreshold;
        m_Bloom.intensity = m_CurrentState.BloomIntensity;
        m_Bloom.blurSize = m_CurrentState.BloomBlurSize;
        m_Bloom.blurIterations = m_CurrentState.BloomIterations;
        // The Lookup getter must find a DynamicLookup component on the camera, or this line fails.
        Lookup.Black = m_CurrentState.LookupBlack;
        Lookup.Amount = m_CurrentState.LookupAmount;

        m_CurrentAmbientSound = m_CurrentState.AmbientSound;
        if (!string.IsNullOrEmpty(m_CurrentState.AmbientSound))
        {
            BackgroundSound.instance.PlayAmbient(m_CurrentState.AmbientSound, true, 1.5f);
        }

        // Placed after the new state is stored, because UpdateWeather reads its BlocksWeather.
        UpdateWeather();

        // Called after the generic settings, so a state's own side effects, such as music or
        // camera filters, come last.
        state.On();

        // Without this snap the first frames would ease from whatever RenderSettings and the
        // lights held at load time.
        if(initial)
        {
            RenderSettings.ambientSkyColor = m_CurrentState.SkyColor;
            RenderSettings.ambientEquatorColor = m_CurrentState.EquatorColor;
            RenderSettings.ambientGroundColor = m_CurrentState.GroundColor;

            if (m_CurrentState.SunEnabled)
            {
                m_SunLight.color = m_CurrentState.SunColor;
                m_SunLight.intensity = m_CurrentState.SunIntensity;
            }
            if (m_CurrentState.MoonEnabled)
            {
                m_MoonLight.intensity = m_CurrentState.MoonIntensity;
            }

            if (m_CurrentState.RimLightEnabled)
            {
                m_RimLight.color = m_CurrentState.RimColor;
            }

            // The same fog assignments Update makes each frame, applied at full value rather than
            // eased.
            if (m_CurrentState.FogEnabled)
            {
                RenderSettings.fogMode = FogMode.Linear;
                RenderSettings.fogStartDistance = m_FogStartDistance;
                RenderSettings.fogEndDistance = m_FogEndDistance;
                RenderSettings.fogColor = m_CurrentState.FogColor;
                RenderSettings.fogDensity = m_CurrentState.FogDensity;
            }
        }
    }

    /// <summary>
    /// Runs from SetState and from WeatherChanged. Both particle objects are active whenever
    /// weather is not blocked, but the storm system plays only during a blizzard. Snow emission
    /// switches between the storm and regular rates, 2000 or 800 with the defaults.
    /// </summary>
    private void UpdateWeather()
    {
        m_Snow.gameObject.SetActive(!m_CurrentState.BlocksWeather);
        m_WinterStorm.gameObject.SetActive(!m_CurrentState.BlocksWeather);
        var playStorm = !m_CurrentState.BlocksWeather && WeatherController.CurrentWeather == WeatherState.Blizzard;
        if(playStorm)
        {
            m_WinterStorm.Play();
            BackgroundSound.instance.PlayAmbient("WinterStorm", true, 1.5f);
        }
        else
        {
            m_WinterStorm.Stop();
            BackgroundSound.instance.StopAmbient("WinterStorm", true, 2.5f);
        }
        // rateOverTime is a MinMaxCurve struct, so it is changed on a copy and assigned back
        // through the emission module handle.
        var rateOverTime = m_Snow.emission.rateOverTime;
        rateOverTime.constantMax = playStorm ? m_SnowEmissionStorm : m_SnowEmissionRegular;
        var emission = m_Snow.emission;
        emission.rateOverTime = rateOverTime;
    }

    /// <summary>
    /// Null until SetPlayer runs; UpdateState then chooses PlayerSelectState, and UpdatePosition
    /// leaves the particles where they are.
    /// </summary>
    private Player m_Player;

    /// <summary>
    /// Filled in Start from the bloom and lookup components and returned by OutsideState.
    /// </summary>
    private float m_DefaultBloomThreshold;
    private float m_DefaultBloomIntensity;
    private float m_DefaultBloomBlurSize;
    private int m_DefaultBloomBlurIterations;

    private Color m_DefaultLookupBlack;
    private float m_DefaultLookupAmount;

    /// <summary>
    /// Treats RGB as a point in 3D space and moves it at most maxDistanceDelta along a straight
    /// line, so all channels arrive together. For example, from (0,0,0) toward (1,0,0) with a step
    /// of 0.2 the result is (0.2,0,0). Alpha is dropped, and the three-argument Color constructor
    /// sets it to 1.
    /// </summary>
    private static Color ColorMoveTowards(Color current, Color target, float maxDistanceDelta)
    {
        Vector3 result = Vector3.MoveTowards(new Vector3(current.r, current.g, current.b), new Vector3(target.r, target.g, target.b), maxDistanceDelta);
        return new Color(result.x, result.y, result.z);
    }

    private void Update()
    {
        // Does nothing until Init or SetPlayer has applied a first state.
        if (m_CurrentState == null)
        {
            return;
        }

        UpdatePosition();
        // With the default factor 0.2 at 60 frames per second this is about 0.0033 per frame for
        // every eased value.
        float delta = m_CurrentState.TransitionDeltaFactor * Time.deltaTime;

        RenderSettings.ambientSkyColor = ColorMoveTowards(RenderSettings.ambientSkyColor, m_CurrentState.SkyColor, delta);
        RenderSettings.ambientEquatorColor = ColorMoveTowards(RenderSettings.ambientEquatorColor, m_CurrentState.EquatorColor, delta);
        RenderSettings.ambientGroundColor = ColorMoveTowards(RenderSettings.ambientGroundColor, m_CurrentState.GroundColor, delta);

        if (m_CurrentState.SunEnabled)
        {
            // The sun pivot is DayNightControl's own transform; its rotation is set directly, not
            // eased.
            DayNightControl.transform.rotation = m_CurrentState.SunRotation;
            m_SunLight.color = ColorMoveTowards(m_SunLight.color, m_CurrentState.SunColor, delta);
            m_SunLight.intensity = Mathf.MoveTowards(m_SunLight.intensity, m_CurrentState.SunIntensity, delta);
        }

        if (m_CurrentState.MoonEnabled)
        {
            m_MoonLight.intensity = Mathf.MoveTowards(m_MoonLight.intensity, m_CurrentState.MoonIntensity, delta);
            m_MoonLight.transform.rotation = m_CurrentState.MoonRotation;
        }

        if (m_CurrentState.RimLightEnabled)
        {
            m_RimLight.color = ColorMoveTowards(m_RimLight.color, m_CurrentState.RimColor, delta);
            // The rim light takes the inverse of the sun pivot's rotation.
            m_RimLight.transform.rotation = Quaternion.Inverse(DayNightControl.transform.rotation);

            // Cycle time is in the same units as DayCycleLength. The rim light ramps up during the
            // first unit and down during the last. In a 120-long cycle, time 0.5 gives half the
            // peak and time 119.25 gives Lerp(peak, 0, 0.25), which is 0.75 of the peak.
            float time = DayNightControl.CurrentCycleTime;

            if (time < 1)
            {
                m_RimLight.intensity = Mathf.Lerp(0, m_RimlightInitialIntensity, time);
            }
            else if (time > DayNightControl.DayCycleLength - 1)
            {
                m_RimLight.intensity = Mathf.Lerp(m_RimlightInitialIntensity, 0, time - DayNightControl.DayCycleLength + 1);
            }
            else
            {
                m_RimLight.intensity = m_RimlightInitialIntensity;
            }
        }

        // Mode and distances are rewritten every frame, so changes to the serialized start and end
        // distances take effect while playing.
        if (m_CurrentState.FogEnabled)
        {
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogStartDistance = m_FogStartDistance;
            RenderSettings.fogEndDistance = m_FogEndDistance;

            RenderSettings.fogColor = ColorMoveTowards(RenderSettings.fogColor, m_CurrentState.FogColor, delta);
            RenderSettings.fogDensity = Mathf.MoveTowards(RenderSettings.fogDensity, m_CurrentState.FogDensity, delta);
        }

        if (m_CurrentState.GlobalFogEnabled)
        {
            // Eases toward the blizzard or regular distance by a fraction of the gap each frame
            // and snaps once within 0.1. For example, from 50 toward 20 with speed 2 and a frame
            // time of 0.02, the step is 0.04 of the gap, giving 48.8.
            float newFogDistance = WeatherController.CurrentWeather == WeatherState.Blizzard ? m_GlobalFogDistanceStorm : m_GlobalFogDistanceRegular;

            if (Mathf.Abs(m_Fog.startDistance - newFogDistance) > 0.1f)
            {
                m_Fog.startDistance = Mathf.Lerp(m_Fog.startDistance, newFogDistance, Time.deltaTime * m_GlobalFogDistanceSpeed);
            }

            else
                m_Fog.startDistance = newFogDistance;

            m_Fog.heightDensity = m_GlobalFogHeightDensity;
        }

        // Applied every frame, so DepthOfField must exist (see Awake) even in states that disable
        // it.
        m_DepthOfField.enabled = m_CurrentState.DepthOfFieldEnabled;

        // Perlin noise sampled at a slowly moving point (0.01 per second) is multiplied by π to
        // get a heading angle. A noise value of 0.5 gives π/2, so the wind points along +z scaled
        // by the chosen strength.
        var windStrength = WeatherController.CurrentWeather == WeatherState.Blizzard ? m_WindValueStorm : m_WindValueDefault;
        var randNoise = (Mathf.PerlinNoise(Time.time * 0.01f, (Time.time * 0.01f + 50)) * Mathf.PI);
        var wind = new Vector3(Mathf.Cos(randNoise), 0, Mathf.Sin(randNoise)).normalized * windStrength;

        // Publishes the wind to every shader that reads the _StaticWind global.
        Shader.SetGlobalVector(_staticWindPowerParamId, wind);

        // The force curves are constant 1 from Init, so these multipliers are the force itself. A
        // wind of 2 along x gives an x force of 20.
        var module = m_Snow.forceOverLifetime;
        module.xMultiplier = wind.x * 10;
        module.zMultiplier = wind.z * 10;

        module = m_WinterStorm.forceOverLifetime;
        module.xMultiplier = wind.x * 10;
        module.zMultiplier = wind.z * 10;
    }

    /// <summary>
    /// Keeps the weather particles around the viewer. In noclip both follow the camera. Otherwise
    /// snow sits 10 units above the player, and the storm follows the player's x and z while
    /// keeping its own height.
    /// </summary>
    private void UpdatePosition()
    {
        if (m_Player == null)
        {
            return;
        }

        if (CameraMovement.instance.isNoclip)
        {
            m_Snow.transform.position = m_WinterStorm.transform.position = CameraMovement.instance.transform.position;
        } else
        {
            m_Snow.transform.position = m_Player.Position + Vector3.up * 10;
            m_WinterStorm.transform.position = new Vector3( m_Player.Position.x, m_WinterStorm.transform.position.y, m_Player.Position.z);
        }
    } 
}
