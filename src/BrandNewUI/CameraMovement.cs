/*
 * Drives a follow camera that sits as a child of a pivot transform. Each update the pivot is eased
 * toward the player or another target and turned toward a yaw the player reports. The camera is
 * also slid along its starting local direction to the current zoom distance. Zoom changes come
 * from mouse scroll, from a mapped action that cycles three steps, and from the player's Detection
 * stat, which sets the maximum. A free-fly mode replaces all of this with keyboard and mouse
 * movement of the camera itself. OnInit wires stats, input and effects to the player, OnUninit
 * removes those subscriptions, and a coroutine blends the vignette between presets.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityStandardAssets.CinematicEffects;
using UnityStandardAssets.ImageEffects;

namespace BrandNewUI
{
    public class CameraMovement : PlayerUIBehaviour
    {
        /// <summary>
        /// Preset picked by UpdateVignette; None fades darkness and sharpness to zero with the
        /// center at mid-screen.
        /// </summary>
        public enum VignetteType
        {
            None,
            Global,
            StatBars
        }

        private float m_Rotation;
        private BlurOptimized m_BlurOptimized;

        /// <summary>
        /// Yaw-only matrix rebuilt by the Rotation setter; it starts as identity so it is usable
        /// before any rotation happens.
        /// </summary>
        private Matrix4x4 _rotationMatrix = Matrix4x4.identity;

        /// <summary>
        /// Sideways follow offset worked out once by a raycast while PlayerCameraOffset is
        /// non-zero; it is cleared when that offset is cleared, so the next use raycasts again.
        /// </summary>
        private Vector3 m_TargetPositionOffset;

        CameraShake m_CameraShake;
        // Noclip Camera Functions
        public bool isNoclip;
        /// <summary>
        /// Distance added to the free-fly target each frame a movement key is held, not per second;
        /// the scroll wheel changes it with a floor of zero.
        /// </summary>
        private float noclipSpeed = 2f;
        private float noclipSmoothModifier = 5f;
        private float noclipCamSmoothModifier = 5f;
        private Vector3 noclipTargetPosition;
        private Quaternion noclipTargetRotation;

        // Normal
        public static CameraMovement instance { get; private set; }

        public Camera cam;
        private float speed = 5f;
        private float moveSpeed = 5f;
        private float shootSpeed = 1f;
        private Vector3 target;
        public Transform targetTransform;

        /// <summary>
        /// Unit direction of the camera's local position under its pivot, taken in Awake; zoom is a
        /// distance along this direction.
        /// </summary>
        private Vector3 zoomOffset;
        private float zoom;
        private float zoomTarget;
        private float zoomMin = 0f;
        public float zoomMax;
        private float zoomVelocity;
        /// <summary>
        /// SmoothDamp time for reaching zoomTarget: short after scroll or a mode change, and the
        /// longer zoomTimeOut after ZoomOut.
        /// </summary>
        private float zoomTime;
        private float scrollFactor = 10;
        private float zoomTimeScroll = 0.25f;
        private float zoomTimeOut = 2f;
        private float zoomThreashold = 0.01f;

        private float rotationTime = 0.35f;
        private float rotationTarget;
        private float rotationVelocity;
        private float rotationThreashold = 0.1f;

        private Stat detection;

        [HideInInspector] public bool targetNotPlayer = false;

        [Header("Vingette Settings")]
        [SerializeField] private Vector2 m_GlobalVingetteCenter = new Vector2(0.5f, 0.5f);
        [SerializeField] private float m_GlobalSharpness = 29f;
        [SerializeField] private float m_GlobalDarkness = 36f;
        [SerializeField] private Vector2 m_StatBarVingetteCenter = new Vector2(0.76f, 0.79f);
        [SerializeField] private float m_StatBarSharpness = 60f;
        [SerializeField] private float m_StatBarDarkness = 2.5f;

        [Header("Vingette Pulsation")]
        [SerializeField] private float m_GlobalPulseRange = 4f;
        [SerializeField] private float m_GlobalPulseSpeed = 3f;
        [SerializeField] private float m_StatBarPulseRange = 2f;
        [SerializeField] private float m_StatBarPulseSpeed = 1.5f;

        [NonSerialized] public Colorful.FastVignette vignette;

        public float Rotation
        {
            get => m_Rotation;
            private set
            {
                // Skipping equal values avoids rebuilding the matrix on frames where the yaw has
                // not changed.
                if (value == m_Rotation) return;
                m_Rotation = value;
                _rotationMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, value, 0), Vector3.one);
            }
        }

        public Matrix4x4 rotationMatrix => _rotationMatrix;

        public BlurOptimized BlurOptimized
        {
            get
            {
                if (m_BlurOptimized == null)
                {
                    m_BlurOptimized = GetComponent<BlurOptimized>();
                }
                return m_BlurOptimized;
            }
        }

        public Vector3 PlayerCameraOffset { get; set; }

        /// <summary>
        /// Fetches the CameraShake component on first access and caches it.
        /// </summary>
        public CameraShake CameraShake => m_CameraShake != null ? m_CameraShake : m_CameraShake = GetComponent<CameraShake>();

        Transform parent => transform.parent;

        [SerializeField] private GlowController m_GlowController;

        public GlowController GlowController => m_GlowController;

        private void Awake()
        {
            instance = this;

            vignette = GetComponent<Colorful.FastVignette>();

            cam = GetComponent<Camera>();
            // The editor-placed local position gives both the zoom direction and the maximum
            // distance, and half of that distance becomes the minimum and the start. Example: (0,
            // 6, -8) gives direction (0, 0.6, -0.8), zoomMax 10, and zoom 5.
            zoomOffset = transform.localPosition.normalized;
            zoomMax = transform.localPosition.magnitude;
            zoom = zoomTarget = zoomMin = zoomMax / 2;
            transform.localPosition = zoomMin * zoomOffset;
            Rotation = 0;
        }

        private void OnEnable()
        {
            cam.enabled = true;
        }

        private void OnDisable()
        {
            cam.enabled = false;
        }


        protected override void OnInit()
        {
            // Applying the current value right after subscribing makes zoomMax follow the stat
            // from the start, not only from its first change.
            detection = Player.GetStat(StatType.Detection);
            detection.OnChange += DetectionChanged;
            DetectionChanged(detection);

            m_GlowController.Init(Player, MappingController, Locator, PlayerUIRoot);
            GetComponent<SilhouettePostEffect>()?.Init(Player, MappingController, Locator, PlayerUIRoot);

            Player.CameraAngleChanged += OnCameraAngleChanged;

            // The set is kept in a field so that OnUninit unregisters the same instance registered
            // here.
            m_ZoomModChangeMappings = new MappingSet("Zoom Mappings", new System.Collections.Generic.Dictionary<InputAction, Action<InputKeyActionType>>()
            {
                {InputAction.ChangeZoom, OnChangedZoomMode}
            });
            MappingController.RegisterMapping(m_ZoomModChangeMappings);
            MappingController.SubscribeToValue(SubscribedValueType.Scroll, OnMouseScroll);

            // When a depth-of-field effect is present, its focus tracks the player's transform.
            DepthOfField depthOfField = GetComponent<DepthOfField>();
            if (depthOfField != null)
            {
                depthOfField.focus.transform = Player.transform;
            }
        }

        protected override void OnUninit()
        {
            detection.OnChange -= DetectionChanged;
            Player.CameraAngleChanged -= OnCameraAngleChanged;

            MappingController.UnregisterMapping(m_ZoomModChangeMappings);
            MappingController.UnsubscribeToValue(SubscribedValueType.Scroll, OnMouseScroll);
        }

        /// <summary>
        /// Only stores the goal; OnUpdate eases Rotation toward it. The change is also reported to
        /// the tutorial and quest systems as a camera rotation.
        /// </summary>
        private void OnCameraAngleChanged(float angle)
        {
            rotationTarget = angle;
            Player.NewTutorial.AuthNotifyEvent(new NetObjects.TutorialEvent(NetObjects.TutorialEventType.RotateCamera, ""));
            Player.QuestSystem.NotifyEvent(new QuestEvent.Custom("RotateCamera"));
        }

        private void OnMouseScroll(Vector2 dir)
        {
            // Scroll zoom is ignored while a gamepad is the active device.
            if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
            {
                return;
            }

            // Scrolling up zooms in. Example: dir.y of 1 gives delta -10, so zoomTarget 20 becomes
            // 10, clamped to [zoomMin, zoomMax].
            var delta = -dir.y * scrollFactor;

            if (delta != 0 && ZoomCanvasCondition())
            {
                zoomTarget = Mathf.Clamp(zoomTarget + delta, zoomMin, zoomMax);
                zoomTime = zoomTimeScroll;
            }
        }

        private void OnChangedZoomMode(InputKeyActionType type)
        {
            // Acts only on the press, not on hold or release.
            if (type != InputKeyActionType.Down) return;

            // The step is re-derived from zoomTarget, so zoom changes from scroll or the stat
            // since the last press are taken into account before advancing.
            m_CurrentZoomMod = CheckZoomMode();

            // Steps Min to Medium to Max and wraps Max back to Min, treating ZoomMode as
            // consecutive integers that end at Max.
            int newValue = (int)m_CurrentZoomMod + 1;
            if (newValue > (int)ZoomMode.Max) m_CurrentZoomMod = ZoomMode.Min;
            else m_CurrentZoomMod = (ZoomMode)newValue;

            zoomTime = zoomTimeScroll;
            switch (m_CurrentZoomMod)
            {
                case ZoomMode.Min:
                    zoomTarget = zoomMin;
                    break;
                case ZoomMode.Medium:
                    zoomTarget = (zoomMax + zoomMin) / 2;
                    break;
                case ZoomMode.Max:
                    zoomTarget = zoomMax;
                    break;
            }
        }

        protected override void OnUpdate()
        {
            // Free-fly moves the camera's own transform, not the pivot, and skips the player
            // checks of the follow branch.
            if (isNoclip)
            {
                Vector3 temp = Vector3.zero;

                // W/S and A/D move along the camera's forward and right axes, and E/Q along its up
                // axis.
                if (Input.GetKeyDown(KeyCode.W) || Input.GetKey(KeyCode.W))
                {
                    temp += transform.forward;
                }
                if (Input.GetKeyDown(KeyCode.A) || Input.GetKey(KeyCode.A))
                {
                    temp += transform.right * -1;
                }
                if (Input.GetKeyDown(KeyCode.S) || Input.GetKey(KeyCode.S))
                {
                    temp += transform.forward * -1;
                }
                if (Input.GetKeyDown(KeyCode.D) || Input.GetKey(KeyCode.D))
                {
                    temp += transform.right;
                }
                if (Input.GetKeyDown(KeyCode.E) || Input.GetKey(KeyCode.E))
                {
                    temp += transform.up;
                }
                if (Input.GetKeyDown(KeyCode.Q) || Input.GetKey(KeyCode.Q))
                {
                    temp += transform.up * -1;
                }

                // Normalizing keeps diagonal moves as fast as straight ones. With no key held, the
                // zero vector stays zero and the target does not move.
                noclipTargetPosition += temp.normalized * noclipSpeed;

                // Mouse Y pitches about the local right axis (multiplied on the right), while
                // Mouse X yaws about world up (multiplied on the left), so yawing never rolls the
                // horizon.
                noclipTargetRotation *= Quaternion.Euler(-Vector3.right * Input.GetAxis("Mouse Y"));
                noclipTargetRotation = Quaternion.Euler(Vector3.up * Input.GetAxis("Mouse X")) * noclipTargetRotation;

                // Each frame closes a deltaTime-scaled fraction of the gap to the targets, which
                // smooths the movement.
                transform.position = Vector3.Lerp(transform.position, noclipTargetPosition, Time.deltaTime * noclipSmoothModifier);
                transform.rotation = Quaternion.Lerp(transform.rotation, noclipTargetRotation, Time.deltaTime * noclipCamSmoothModifier);

                noclipSpeed += Input.GetAxis("Mouse ScrollWheel") * 0.2f;
                if (noclipSpeed < 0)
                {
                    noclipSpeed = 0;
                }
            }
            else
            {
                // Following needs a player with authority; without one the camera holds still.
                if (Player == null || !Player.HasAuthority) return;

                // DeltaAngle takes the short way round: from 10 to a target of 350 it is 20
                // degrees away, not 340.
                if (Mathf.Abs(Mathf.DeltaAngle(Rotation, rotationTarget)) > rotationThreashold)
                {
                    Rotation = Mathf.SmoothDampAngle(Rotation, rotationTarget,
                        ref rotationVelocity, rotationTime);
                    // Writing the yaw to the pivot and reading it back keeps Rotation in the
                    // pivot's own 0–360 form, so later comparisons and the cached matrix match
                    // what is shown.
                    parent.eulerAngles = new Vector3(0, Rotation);
                    Rotation = parent.eulerAngles.y;
                    UpdateCompas();
                }

                // The camera slides along zoomOffset until it is within zoomThreashold of the
                // target distance.
                if (Mathf.Abs(zoom - zoomTarget) > zoomThreashold)
                {
                    zoom = Mathf.SmoothDampAngle(zoom, zoomTarget,
                        ref zoomVelocity, zoomTime);
                    transform.localPosition = zoomOffset * zoom;
                }

                // Speed is reset every frame, and aiming below may lower it.
                speed = moveSpeed;
                // PlayerCameraOffset is used as a screen point. The pivot is shifted by the ground
                // distance between the player and the world point under that screen point.
                if (PlayerCameraOffset != Vector3.zero)
                {
                    if (m_TargetPositionOffset == Vector3.zero)
                    {
                        // On a miss the offset stays zero, so the raycast is retried on the next
                        // frame.
                        if (Physics.Raycast(cam.ScreenPointToRay(PlayerCameraOffset), out var hit))
                        {
                            var offset = hit.point - Player.Position;
                            offset = Vector3.ProjectOnPlane(offset, Vector3.up);
                            // Only the horizontal distance is kept, laid along the negative x
                            // axis.
                            m_TargetPositionOffset = Vector3.left * offset.magnitude;
                        }
                    }

                    target = Vector3Extension.RelativeTo(m_TargetPositionOffset, Player.Position, Quaternion.AngleAxis(Rotation, Vector3.up));
                }
                else
                {
                    m_TargetPositionOffset = Vector3.zero;
                    // With targetNotPlayer set and no targetTransform, target keeps its previous
                    // value.
                    if (!targetNotPlayer)
                    {
                        target = Player.Position;
                    }
                    else if (targetTransform != null)
                    {
                        target = targetTransform.position;
                    }

                    // While aiming with the Sniper skill, the follow point moves 4 units toward
                    // the aim point and is chased at shootSpeed, 1 instead of 5.
                    if (!Player.Dead && Player.Control.InAiming && Player.Skills.Learned("Sniper"))
                    {
                        target += (Player.Control.AimPoint - Player.Position).normalized * 4f;
                        speed = shootSpeed;
                    }
                }
                // Lerping by deltaTime times speed closes that fraction of the gap each frame. At
                // 60 fps and speed 5 this is about 8% per frame.
                parent.position = Vector3.Lerp(parent.position, target, Time.deltaTime * speed);
            }
        }

        private bool ZoomCanvasCondition()
        {
            return true;
        }

        private void UpdateCompas()
        {
        }


        /// <summary>
        /// Runs on every stat change and once in OnInit. The stat value becomes both the limit and
        /// the current target, so a higher value zooms the camera out to the new limit.
        /// </summary>
        public void DetectionChanged(Stat detection)
        {
            zoomTarget = zoomMax = detection.value;
        }

        /// <summary>
        /// Snaps the pivot onto the player without easing.
        /// </summary>
        public void ResetPosition()
        {
            if (Player == null) { return; }
            parent.position = Player.Position;
        }

        /// <summary>
        /// Snaps the camera to zoomMin, then lets OnUpdate ease it out to zoomMax over the slower
        /// zoomTimeOut.
        /// </summary>
        public void ZoomOut()
        {
            if (Player != null)
            {
                parent.position = Player.Position;
            }
            transform.localPosition = zoomMin * zoomOffset;
            zoom = zoomMin;
            zoomTarget = zoomMax;
            zoomTime = zoomTimeOut;
        }



        /// <summary>
        /// Splits [zoomMin, zoomMax] into thirds and reports which third zoomTarget is in. Example:
        /// min 5 and max 20 give a range of 5, so targets up to 10 are Min, up to 15 are Medium,
        /// and higher ones are Max.
        /// </summary>
        private ZoomMode CheckZoomMode()
        {
            var range = (zoomMax - zoomMin) / 3;
            if (zoomTarget <= zoomMin + range) return ZoomMode.Min;
            if (zoomTarget <= zoomMin + 2 * range) return ZoomMode.Medium;
            return ZoomMode.Max;
        }

        bool m_GlobalActive;
        bool m_StatBarActive;


        /// <summary>
        /// Each setter re-evaluates the vignette at once.
        /// </summary>
        public bool GlobalVignetteActive
        {
            get => m_GlobalActive;
            set
            {
                m_GlobalActive = value;
                UpdateVignette();
            }
        }

        public bool StatBarVignetteActive
        {
            get => m_StatBarActive;
            set
            {
                m_StatBarActive = value;
                UpdateVignette();
            }
        }

        /// <summary>
        /// Global wins over StatBars when both are active; with neither active the vignette fades
        /// out.
        /// </summary>
        private void UpdateVignette()
        {
            if (m_GlobalActive)
            {
                SetVignette(VignetteType.Global);
                return;
            }
            if (m_StatBarActive)
            {
                SetVignette(VignetteType.StatBars);
                return;
            }
            SetVignette(VignetteType.None);
        }

        private void SetVignette(VignetteType type)
        {
            // Stops a running blend or an endless pulse before starting the next one. It also
            // stops any other coroutine on this component.
            StopAllCoroutines();
            StartCoroutine(SetVignetteCoroutine(type));
        }

        /// <summary>
        /// Blends from the current values to the preset over about one second. For Global and
        /// StatBars it then pulses darkness until the next SetVignette stops it.
        /// </summary>
        private IEnumerator SetVignetteCoroutine(VignetteType type)
        {
            var time = 0f;
            var curDark = vignette.Darkness;
            var curSharp = vignette.Sharpness;
            var curCenter = vignette.Center;

            var targetDark = 0f;
            var targetSharp = 0f;
            var targetCenter = Vector2.zero;

            switch (type)
            {
                case VignetteType.Global:
                    targetCenter = m_GlobalVingetteCenter;
                    targetSharp = m_GlobalSharpness;
                    targetDark = m_GlobalDarkness;
                    break;
                case VignetteType.StatBars:
                    targetCenter = m_StatBarVingetteCenter;
                    targetSharp = m_StatBarSharpness;
                    targetDark = m_StatBarDarkness;
                    break;
                case VignetteType.None:
                    targetCenter = new Vector2(.5f, .5f);
                    targetSharp = 0f;
                    targetDark = 0f;
                    break;
            }

            // The do-while runs at least one frame, and because Lerp clamps t at 1, the last frame
            // lands exactly on the targets.
            do
            {
                time += Time.deltaTime;
                vignette.Sharpness = Mathf.Lerp(curSharp, targetSharp, time);
                vignette.Darkness = Mathf.Lerp(curDark, targetDark, time);
                vignette.Center = Vector2.Lerp(curCenter, targetCenter, time);
                yield return null;
            } while (time < 1f);

            if (type != VignetteType.None)
            {
                var pulseRange = 0f;
                var speed = 0f;
                // The pulse swings around the darkness that the blend reached.
                var startedValue = vignette.Darkness;
                var timer = 0f;

                switch (type)
                {
                    case VignetteType.Global:
                        pulseRange = m_GlobalPulseRange;
                        speed = m_GlobalPulseSpeed;
                        break;
                    case VignetteType.StatBars:
                        pulseRange = m_StatBarPulseRange;
                        speed = m_StatBarPulseSpeed;
                        break;
                }

                while (true)
                {
                    timer += Time.deltaTime;
                    // PingPong runs between 0 and pulseRange, so darkness swings down by up to
                    // pulseRange squared. Example: Global with range 4 and speed 3 dips from 36 to
                    // 20 and back, taking 4/3 s each way.
                    vignette.Darkness = startedValue - pulseRange * Mathf.PingPong(timer * speed, pulseRange);
                    yield return null;
                }
            }
        }

        /// <summary>
        /// OnUpdate then eases the yaw back to zero.
        /// </summary>
        public void ResetRotation()
        {
            rotationTarget = 0;
        }

        /// <summary>
        /// Enabling starts the free-fly targets at the current camera pose, so nothing jumps, and
        /// clears targetTransform. Disabling hands the pivot back to following the player.
        /// </summary>
        public void SetNoclip(bool enabled)
        {
            if (enabled)
            {
                isNoclip = true;
                targetNotPlayer = true;
                targetTransform = null;
                noclipTargetPosition = transform.position;
                noclipTargetRotation = transform.rotation;
            }
            else
            {
                isNoclip = false;
                targetNotPlayer = false;
            }
        }

        private MappingSet m_ZoomModChangeMappings;
        /// <summary>
        /// Last zoom step chosen; it is recomputed from zoomTarget on every press.
        /// </summary>
        private ZoomMode m_CurrentZoomMod;
    }
}
