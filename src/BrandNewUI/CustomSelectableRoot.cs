/// <summary>
/// A single selectable root for UI control
/// </summary>
/// 
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
    /// <summary>
    /// Owns one group of CustomSelectable components under this object and moves a single current
    /// selection among them from directional input. Init supplies the MappingController, builds the
    /// navigation and accept mapping sets and registers them according to the registration type.
    /// Rebuild recollects the group on enable, at the end of Init and whenever Update sees the
    /// child or hierarchy count change. Selectables on or under a nested CustomSelectableRoot are
    /// left to that root. FindSelectable picks a neighbour from on-screen geometry, and Select
    /// swaps the selection and raises WasSelected.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CustomSelectableRoot : MonoBehaviour, IEnumerable<CustomSelectable>
    {
        #region ENUM

        /// <summary>
        /// Decides whether FindSelectable wraps to the farthest candidate in the same row or column
        /// when nothing lies ahead. Horizontal applies only to left and right moves, Vertical only
        /// to up and down, and Both to either.
        /// </summary>
        private enum LoopType
        {
            None,
            Horizontal,
            Vertical,
            Both,
        }

        /// <summary>
        /// Decides who calls RegisterMapping: Manual leaves it to the caller, Init registers once
        /// during Init, and EnableDisable follows OnEnable and OnDisable once initialised.
        /// </summary>
        private enum MappingRegistationType
        {
            Manual, Init, EnableDisable,
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// Every event starts with a no-op handler, so the code below raises them without null
        /// checks.
        /// </summary>
        public event Action<InputKeyActionType> AltRightEvent = a => { };
        public event Action<InputKeyActionType> AltLeftEvent = a => { };
        public event Action<InputKeyActionType> AltDownEvent = a => { };
        public event Action<InputKeyActionType> AltUpEvent = a => { };
        public event Action<InputKeyActionType> AcceptEvent = a => { };
        public event Action<CustomSelectable> WasSelected = a => { };
        /// <summary>
        /// Raised after every alternate-direction input of any key action type with whatever is
        /// current then, even when nothing moved.
        /// </summary>
        public event Action<CustomSelectable> WasSelectedAfterAltMove = a => { };
        public event Action BeforeRebuild = () => { };
        public event Action AfterRebuild = () => { };

        #endregion

        #region EDITOR SERIALIZED FIELD

        /// <summary>
        /// Read only through Interactable, which also requires Initialized, so the root stays
        /// non-interactable until Init whatever is set here.
        /// </summary>
        [SerializeField]
        [Header("Make all controlled selectables (non)interactable")]
        private bool m_Interactable = true;

        [Header("If true, selectables with 'Interactable' flag sets to 'false' will be " +
            "selected, but it still can't be submitted")]
        [SerializeField]
        private bool m_SelectNotInteractable;

        [SerializeField] private MappingRegistationType m_MappingRegistrationType;
        [SerializeField] private LoopType m_LoopType;

        #endregion

        #region PROPERTIES

        public bool Initialized { get; private set; }

        public bool Interactable {
            get { return Initialized && m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>
        /// If set to true all ui selectables with "interactable" property set to false
        /// will still be selectable for UI purpose, but won't be submitable
        /// </summary>
        public bool SelectNotInteractable
        {
            get { return Initialized && m_SelectNotInteractable; }
            set { m_SelectNotInteractable = value; }
        }

        /// <summary>
        /// Cached result of GetValidSelectables from the last Rebuild. It starts as an empty array,
        /// so navigation and ContainsGameObject find nothing before the first rebuild. The stored
        /// Where query is deferred, so its null test reruns on each enumeration: selectables
        /// destroyed since the rebuild drop out, while new ones appear only after another Rebuild.
        /// </summary>
        private IEnumerable<CustomSelectable> SelectablesInRoot = new CustomSelectable[0];
        /// <summary>
        /// Returns currently selected selectable
        /// </summary>
        public CustomSelectable CurrentSelectable { get; private set; }

        /// <summary>
        /// Check if selectable roots is controlling selectable from given game object
        /// </summary>
        /// <param name="go"></param>
        /// <returns></returns>
        public bool ContainsGameObject(GameObject go) {
            // Matches only each selectable's own game object, so a child object of a selectable
            // does not count. A null set gives false through the null-conditional compared with
            // true.
            return SelectablesInRoot?.Any(s => s.gameObject == go) == true;
        }

        #endregion

        #region MAPPINGS AND INPUT CALLBACKS

        /// <summary>
        /// OnInit adds the navigation and accept sets to this, and this combined set is what gets
        /// registered and unregistered with the controller.
        /// </summary>
        public CombinedMappingSet MainMappings = new CombinedMappingSet();

        public MappingController MappingController { get; private set; }

        public MappingSet NavigationMapping { get; private set; }
        /// <summary>
        /// Only Hold events move the selection here. They are throttled by HoldTheshold against
        /// unscaled time, so repeats continue while the time scale is zero. Example: a move at 10.0
        /// s blocks holds at 10.1 and 10.2 s, and a hold at 10.3 s moves again. The four direction
        /// handlers share m_LastHoldTime and work the same way.
        /// </summary>
        public void OnAltRight(InputKeyActionType type)
        {
            if (type == InputKeyActionType.Hold)
            {
                if (Time.unscaledTime - m_LastHoldTime > HoldTheshold)
                {
                    Select(FindSelectable(Vector3.right));
                    m_LastHoldTime = Time.unscaledTime;
                }
            }

            AltRightEvent(type);
            WasSelectedAfterAltMove(CurrentSelectable);
        }

        public void OnAltLeft(InputKeyActionType type)
        {
            if (type == InputKeyActionType.Hold)
            {
                if (Time.unscaledTime - m_LastHoldTime > HoldTheshold)
                {
                    Select(FindSelectable(Vector3.left));
                    m_LastHoldTime = Time.unscaledTime;
                }
            }

            AltLeftEvent(type);
            WasSelectedAfterAltMove(CurrentSelectable);
        }

        public void OnAltUp(InputKeyActionType type)
        {
            if (type == InputKeyActionType.Hold)
            {
                if (Time.unscaledTime - m_LastHoldTime > HoldTheshold)
                {
                    Select(FindSelectable(Vector3.up));
                    m_LastHoldTime = Time.unscaledTime;
                }
            }


            AltUpEvent(type);
            WasSelectedAfterAltMove(CurrentSelectable);
        }

        public void OnAltDown(InputKeyActionType type)
        {
            if (type == InputKeyActionType.Hold)
            {
                if (Time.unscaledTime - m_LastHoldTime > HoldTheshold)
                {
                    Select(FindSelectable(Vector3.down));
                    m_LastHoldTime = Time.unscaledTime;
                }
            }


            AltDownEvent(type);
            WasSelectedAfterAltMove(CurrentSelectable);
        }

        public MappingSet AcceptMapping { get; private set; }

        /// <summary>
        /// Submits only on a Down event while the controller reports a gamepad. A Down from another
        /// device returns before AcceptEvent, and every other action type still raises it. Submit
        /// is skipped when the current selectable is not interactable, even if
        /// SelectNotInteractable let it be selected.
        /// </summary>
        public void OnAccept(InputKeyActionType type)
        {
            if (type == InputKeyActionType.Down)
            {
                if (MappingController.CurrentInputDevice != InputDeviceType.GamePad)
                {
                    return;
                }

                if (CurrentSelectable != null && CurrentSelectable.Interactable)
                {
                    CurrentSelectable.Submit();
                }
            }

            AcceptEvent(type);
        }

        /// <summary>
        /// Same gating as OnAccept, but it calls ShiftSubmit and raises no event.
        /// </summary>
        public void OnQuickSlotTransferAction(InputKeyActionType type)
        {
            if (type == InputKeyActionType.Down)
            {
                if (MappingController.CurrentInputDevice != InputDeviceType.GamePad)
                {
                    return;
                }

                if (CurrentSelectable != null && CurrentSelectable.Interactable)
                {
                    CurrentSelectable.ShiftSubmit();
                }
            }
        }
        #endregion

        #region UNITY CALLBACKS

        /// <summary>
        /// Rebuilds on every enable, even before Init, so children activated while disabled are
        /// picked up. Registration waits for Init.
        /// </summary>
        private void OnEnable()
        {
            Rebuild();

            if (!Initialized)
            {
                return;
            }

            if (m_MappingRegistrationType == MappingRegistationType.EnableDisable)
            {
                RegisterMapping();
            }
        }


        private void OnDisable()
        {
            if (!Initialized)
            {
                return;
            }

            if (m_MappingRegistrationType == MappingRegistationType.EnableDisable)
            {
                UnregisterMapping();
            }
        }

        #endregion

        #region MANUAL INITIALIZE

        /// <summary>
        /// Initialize selectable root which is controlled from given controller
        /// </summary>
        /// <param name="mappingController"></param>
        public void Init(MappingController mappingController)
        {
            // Repeated calls are ignored, so the first controller passed stays in use.
            if (Initialized)
            {
                return;
            }

            Initialized = true;
            MappingController = mappingController;
            OnInit();
        }

        /// <summary>
        /// init mapping set etc in here
        /// </summary>
        private void OnInit()
        {
            // Use and Drop act as down and up only while a gamepad is the current device. On other
            // devices this set ignores them.
            NavigationMapping = new MappingSet("CustomSelectableRoot_Navigation", new Dictionary<InputAction, Action<InputKeyActionType>>
            {
                { InputAction.AltRight, OnAltRight },
                { InputAction.AltLeft, OnAltLeft },
                { InputAction.Use, type =>
                    {
                        if (MappingController.CurrentInputDevice == InputDeviceType.GamePad) {
                            OnAltDown(type);
                        }
                    }
                },
                { InputAction.Drop, type =>
                    {
                        if (MappingController.CurrentInputDevice == InputDeviceType.GamePad) {
                            OnAltUp(type);
                        }
                    }
                }
            });

            AcceptMapping = new MappingSet("CustomSelectableRoot_Accept", new Dictionary<InputAction, Action<InputKeyActionType>>
            {
                { InputAction.Accept, OnAccept },
            });

            // Add's returned value is stored back, and RegisterMapping passes that stored value,
            // so both sets have to be added before registering.
            MainMappings = MainMappings.Add(NavigationMapping, AcceptMapping);


            // OnEnable ran before Init and skipped registration, so an EnableDisable root that is
            // already active registers here. An inactive one waits for its next OnEnable.
            if (m_MappingRegistrationType == MappingRegistationType.Init ||
                (m_MappingRegistrationType == MappingRegistationType.EnableDisable && isActiveAndEnabled))
            {
                RegisterMapping();
            }

            Rebuild();
        }

        #endregion

        /// <summary>
        /// Does nothing before Init, because MappingController is assigned only there.
        /// </summary>
        public void RegisterMapping()
        {
            if (!Initialized)
            {
                return;
            }

            MappingController.RegisterMapping(MainMappings);
        }

        public void UnregisterMapping()
        {
            if (!Initialized)
            {
                return;
            }

            if (MappingController != null && MainMappings != null)
            {
                MappingController.UnregisterMapping(MainMappings);
            }
        }

        /// <summary>
        /// Asks the controller to drop this root's sets on destroy for every registration type,
        /// including Manual and Init. Does nothing if Init never ran.
        /// </summary>
        private void OnDestroy()
        {
            UnregisterMapping();
        }

        private void Update()
        {
            if (!Initialized)
            {
                return;
            }

            OnUpdate();
        }

        #region SELECTABLES AND ROOTS OBTAINING
        private int m_LastHierarchyCount;
        private int m_LastChildCount;

        /// <summary>
        /// Polls every frame after Init. A change in either count triggers Rebuild, and then both
        /// counts are cached; they start at zero. A change that leaves both counts equal is not
        /// noticed.
        /// </summary>
        private void OnUpdate()
        {
            if (m_LastHierarchyCount != transform.hierarchyCount || m_LastChildCount != transform.childCount)
            {
                Rebuild();

                m_LastHierarchyCount = transform.hierarchyCount;
                m_LastChildCount = transform.childCount;
            }
        }

        /// <summary>
        /// BeforeRebuild and AfterRebuild bracket the swap of the cached set, so listeners see the
        /// old set before and the new set after.
        /// </summary>
        public void Rebuild()
        {
            BeforeRebuild();

            SelectablesInRoot = GetValidSelectables();

            AfterRebuild();
        }

        /// <summary>
        /// Includes inactive objects. A selectable is left out when it sits on or under any nested
        /// root, since IsChildOf is also true for the transform itself.
        /// </summary>
        public IEnumerable<CustomSelectable> GetValidSelectables()
        {
            var childRoots = GetChildRoots();

            return GetComponentsInChildren<CustomSelectable>(true)
                .Where(s => s != null && !childRoots.Any(r => s.transform.IsChildOf(r.transform)));
        }

        public IEnumerable<CustomSelectableRoot> GetChildRoots()
        {
            return GetComponentsInChildren<CustomSelectableRoot>(true)
                .Where(r => r != this);
        }

        #endregion

        /// <summary>
        /// Return list of selectables in root, of T type or sub-type
        /// </summary>
        public IEnumerable<T> GetSelectables<T>() where T : CustomSelectable
        {
            // Queries the hierarchy afresh instead of using the cached set, so the result can
            // include selectables added since the last Rebuild.
            return GetValidSelectables()
                .Where(s => s is T)
                .Cast<T>();
        }

        private const float HoldTheshold = 0.25f;
        private float m_LastHoldTime;

        /// <summary>
        /// Takes the first selectable in hierarchy order that is active, passes the interactable
        /// rule, CanBeSelectedByRoot and the optional filter, and calls that selectable's own
        /// Select. The interactable check here ignores bruteForceSelect. If nothing matches,
        /// nothing changes.
        /// </summary>
        public void SelectFirst(Func<CustomSelectable, bool> filter = null, bool bruteForceSelect = false)
        {
            var selectableFirst = SelectablesInRoot.Where(s => CheckAbleToSelect(null, s) && s.CanBeSelectedByRoot
                   && (filter == null || filter(s)))
              .FirstOrDefault();

            if (selectableFirst != null)
            {
                selectableFirst.Select(bruteForceSelect);
            }
        }

        public void DeselectCurrent()
        {
            if (!Interactable)
            {
                return;
            }

            if (CurrentSelectable != null)
            {
                CurrentSelectable.OnDeselect();
            }

            CurrentSelectable = null;
        }

        /// <summary>
        /// The guards run in order: root interactable, moves not blocked, then CheckAbleToSelect. A
        /// null, inactive or already current target therefore changes nothing and raises nothing,
        /// and bruteForceSelect lets a non-interactable target through. The old selection is
        /// deselected before the new one is selected, and WasSelected fires last.
        /// </summary>
        public void Select(CustomSelectable s, bool bruteForceSelect = false, bool playSound = true)
        {
            if (!Interactable)
            {
                return;
            }

            if (BlockMoveSelection)
            {
                return;
            }

            if (!CheckAbleToSelect(CurrentSelectable, s, bruteForceSelect))
            {
                return;
            }

            if (CurrentSelectable != null)
            {
                CurrentSelectable.OnDeselect();
            }
            CurrentSelectable = s;
            s.OnSelect();

            if (playSound && MappingController.CurrentInputDevice == InputDeviceType.GamePad)
            {
                Singleton<AudioSystem>.GetInstance().PlayOverlaySound("MenuMovement", false);
            }
            WasSelected(s);
        }

        /// <summary>
        /// While true, Select ignores every request, including moves from held directions.
        /// </summary>
        public bool BlockMoveSelection { get; set; }

        #region FIND SELECTABLE

        public CustomSelectable FindUp()
        {
            return FindSelectable(Vector3.up);
        }

        public CustomSelectable FindDown()
        {
            return FindSelectable(Vector3.down);
        }

        public CustomSelectable FindLeft()
        {
            return FindSelectable(Vector3.left);
        }

        public CustomSelectable FindRight()
        {
            return FindSelectable(Vector3.right);
        }

        public CustomSelectable FindSelectable(Vector3 dir)
        {
            return FindSelectable(CurrentSelectable, dir);
        }

        /// <summary>
        /// First keeps selectables whose world-space band overlaps the current one across the move
        /// axis and whose centre lies beyond current's centre in the move direction. After the
        /// eligibility checks, it takes the nearest by squared pivot distance. If there is none, it
        /// tries FindSelectableOld, then looping. Its last resort is FindSelectableOld's result,
        /// which is current itself when nothing qualifies, and Select ignores that.
        /// </summary>
        public CustomSelectable FindSelectable(CustomSelectable current, Vector3 dir)
        {
            // With no usable current selection, it returns the first active selectable without the
            // interactable or CanBeSelectedByRoot checks.
            if (current == null || current.gameObject.activeInHierarchy == false)
            {
                // if no current, select first possible
                return SelectablesInRoot.FirstOrDefault(s => s != null && s.gameObject.activeInHierarchy);
            }

            var max = 0f;
            var min = 0f;
            // Only x decides the axis, so a diagonal dir counts as horizontal.
            var axisHorizontal = dir.x != 0;
            if (axisHorizontal)
            {
                min = current.transform.TransformPoint(current.RectTransform.rect.min).y;
                max = current.transform.TransformPoint(current.RectTransform.rect.max).y;
            }
            else
            {
                min = current.transform.TransformPoint(current.RectTransform.rect.min).x;
                max = current.transform.TransformPoint(current.RectTransform.rect.max).x;
            }

            var cam = Camera.main;

            List<CustomSelectable> sameAxis;
            List<CustomSelectable> font;
            if (axisHorizontal)
            {
                // A candidate is in the band when its min or max edge lies inside the band or it
                // spans the whole band. Example: for current y 100 to 140, candidates at 130 to
                // 180 and at 80 to 200 are kept, and one at 150 to 190 is not. Current itself
                // stays in the list until the later checks.
                sameAxis = SelectablesInRoot
                    // between their min and max y edge and object.y
                    .Where(s => (s.transform.TransformPoint(s.RectTransform.rect.min).y >= min &&
                                 s.transform.TransformPoint(s.RectTransform.rect.min).y <= max) ||

                      (s.transform.TransformPoint(s.RectTransform.rect.max).y >= min &&
                      s.transform.TransformPoint(s.RectTransform.rect.max).y <= max) ||


                        (s.transform.TransformPoint(s.RectTransform.rect.min).y <= min &&
                      s.transform.TransformPoint(s.RectTransform.rect.max).y >= max))
                  .ToList();

                // Compares world-space rect centres, so a candidate whose centre ties current's
                // counts in neither direction.
                if (dir.x > 0)
                {
                    // FLOAT RIGHT
                    font = sameAxis.Where(s =>
                        s.transform.TransformPoint(s.RectTransform.rect.center).x > current.transform.TransformPoint(current.RectTransform.rect.center).x)
                        .ToList();
                }
                else
                {
                    // FLOAT LEFT
                    font = sameAxis.Where(s =>
                        s.transform.TransformPoint(s.RectTransform.rect.center).x < current.transform.TransformPoint(current.RectTransform.rect.center).x)
                        .ToList();
                }
            }
            else
            {
                sameAxis = SelectablesInRoot
                    // between their min and max x edge and object.x

                    .Where(s => (s.transform.TransformPoint(s.RectTransform.rect.min).x >= min &&
                                 s.transform.TransformPoint(s.RectTransform.rect.min).x <= max) ||

                      (s.transform.TransformPoint(s.RectTransform.rect.max).x >= min &&
                      s.transform.TransformPoint(s.RectTransform.rect.max).x <= max) ||


                    (s.transform.TransformPoint(s.RectTransform.rect.min).x <= min &&
                      s.transform.TransformPoint(s.RectTransform.rect.max).x >= max))



                  .ToList();
                if (dir.y > 0)
                {
                    // UP
                    font = sameAxis.Where(s =>
                        s.transform.TransformPoint(s.RectTransform.rect.center).y > current.transform.TransformPoint(current.RectTransform.rect.center).y)
                        .ToList();
                }
                else
                {
                    // DOWN
                    font = sameAxis.Where(s =>
                        s.transform.TransformPoint(s.RectTransform.rect.center).y < current.transform.TransformPoint(current.RectTransform.rect.center).y)
                       .ToList();
                }
            }

            // Ordering uses transform.position, the pivot, not the rect centres used for
            // filtering.
            var filtered = font.Where(s => CheckAbleToSelect(current, s) && s.CanBeSelectedByRoot).OrderBy(s => (current.transform.position - s.transform.position).sqrMagnitude).ToList();
            var selectable = filtered.FirstOrDefault();


            if (selectable == null)
            {
                // ok, try to find next
                var alternate = FindSelectableOld(current, dir);
                // FindSelectableOld returns current when nothing scores, so any other result is a
                // real target.
                if (alternate != current)
                {
                    return alternate;
                }

                // Reached only when no eligible selectable lies ahead, so the eligible ones left
                // in the band are level or behind, and the farthest wraps around. Example: in a
                // row at x 0, 100 and 200 with nothing else to the right, moving right from 200
                // picks the item at 0.
                if (m_LoopType != LoopType.None)
                {
                    // last try, look into same column/whatever but from furthest away object
                    var selectableBehind = new List<CustomSelectable>();

                    switch (m_LoopType)
                    {
                        case LoopType.Horizontal:
                            {
                                if (axisHorizontal)
                                {
                                    selectableBehind = sameAxis.Where(s => CheckAbleToSelect(current, s) && s.CanBeSelectedByRoot)
                                        .OrderByDescending(s => (current.transform.position - s.transform.position).sqrMagnitude)
                                        .ToList();
                                }
                            }
                            break;

                        case LoopType.Vertical:
                            {
                                if (!axisHorizontal)
                                {
                                    selectableBehind = sameAxis.Where(s => CheckAbleToSelect(current, s) && s.CanBeSelectedByRoot)
                                        .OrderByDescending(s => (current.transform.position - s.transform.position).sqrMagnitude)
                                        .ToList();
                                }
                            }
                            break;

                        case LoopType.Both:
                            {
                                selectableBehind = sameAxis.Where(s => CheckAbleToSelect(current, s) && s.CanBeSelectedByRoot)
                                        .OrderByDescending(s => (current.transform.position - s.transform.position).sqrMagnitude)
                                        .ToList();
                            }
                            break;
                    }



                    selectable = selectableBehind.FirstOrDefault();
                }
            }

            // This point is reached with null only after FindSelectableOld already returned
            // current, so the call returns current again.
            return selectable ?? FindSelectableOld(current, dir);
        }

        /// <summary>
        /// Scores each eligible selectable from the point where dir leaves the current rect.
        /// Candidates at or behind that point are skipped. The score is the dot product over the
        /// squared distance, which is cosine of angle over distance, so nearer and better aligned
        /// targets win. Example: straight ahead at 100 units scores 0.01, at 200 units 0.005, and
        /// 45 degrees off at 100 units about 0.0071.
        /// </summary>
        private CustomSelectable FindSelectableOld(CustomSelectable from, Vector3 dir)
        {
            if (from == null || from.gameObject.activeInHierarchy == false)
            {
                // if no current, select first possible
                return SelectablesInRoot.FirstOrDefault(s => s != null && s.gameObject.activeInHierarchy);
            }

            dir = dir.normalized;
            // The Vector3 dir is passed as a Vector2, dropping z, and the returned local edge
            // point is converted to world space.
            Vector3 localPos = from.RectTransform.TransformPoint(GetPointOnRectEdge(from.RectTransform, dir));
            var maxScore = Mathf.NegativeInfinity;
            // Starting from `from` means that no eligible candidate yields the current selection
            // rather than null.
            var bestPick = from;

            foreach (var s in SelectablesInRoot)
            {
                // allow to "select" objects with 'Interactable' flag set to false,
                // block object which can be even selected

                if (CheckAbleToSelect(from, s) && s.CanBeSelectedByRoot)
                {
                    Vector3 myVector = s.transform.TransformPoint(s.RectTransform.rect.center) - localPos;
                    float dot = Vector3.Dot(dir, myVector);

                    if (dot <= 0)
                    {
                        continue;
                    }

                    float score = dot / myVector.sqrMagnitude;

                    if (score > maxScore)
                    {
                        maxScore = score;
                        bestPick = s;
                    }
                }
            }

            return bestPick;
        }

        #endregion

        #region HELPERS METHODS

        /// <summary>
        /// Returns false for a null or inactive target. It also returns false for a
        /// non-interactable target unless bruteForceSelect or SelectNotInteractable allows it, and
        /// for the current selection itself. A null current leaves the decision to the other
        /// checks.
        /// </summary>
        private bool CheckAbleToSelect(CustomSelectable current, CustomSelectable target, bool bruteForceSelect = false)
        {
            if (target == null || target.gameObject.activeInHierarchy == false)
            {
                return false;
            }

            if (!bruteForceSelect && !target.Interactable && !SelectNotInteractable)
            {
                // look for another if can't allow not interactable to be selected
                return false;
            }

            return current != target;
        }

        /// <summary>
        /// Divides dir by its larger absolute component so the point lands on the rect border.
        /// Example: for a 200 by 100 rect centred at zero, dir (1, 0) gives (100, 0) and a diagonal
        /// gives the corner (100, 50). A zero dir gives the centre.
        /// </summary>
        private Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null)
            {
                return Vector3.zero;
            }

            if (dir != Vector2.zero)
            {
                dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            }

            dir = rect.rect.center + Vector2.Scale(rect.rect.size, dir * 0.5f);
            return dir;
        }

        #endregion
        /// <summary>
        /// Enumerates the cached set from the last Rebuild, not a fresh query.
        /// </summary>
        public IEnumerator<CustomSelectable> GetEnumerator()
        {
            return SelectablesInRoot.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return SelectablesInRoot.GetEnumerator();
        }
    }
}
