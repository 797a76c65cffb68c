/*
 * Holds an on/off state for an item, with separate on and off icons. The state is serialized as a
 * single boolean. Each accepted change calls the base OnChanged, raises an ItemActivatedEvent on
 * the owning item, and fires StateChanged.
 */
using System;
using Transport;
using UnityEngine;

[Serializable]
public class ActivatableItemComponent : ItemComponent
{
    [SerializeField]
    private Sprite m_IconOn;

    [SerializeField]
    private Sprite m_IconOff;

    [SerializeField]
    private bool m_CanBeDeactivated = true;

    private bool m_IsActive;

    public new Sprite IconOn => this.m_IconOn;

    public new Sprite IconOff => this.m_IconOff;

    public bool IsActive
    {
        get
        {
            return this.m_IsActive;
        }
        set
        {
            // The change is rejected if the value is unchanged, or if it is active→inactive while
            // m_CanBeDeactivated is false. For example, with that flag false, false→true passes
            // but true→false is ignored.
            if (this.m_IsActive != value
                && (!this.m_IsActive || this.m_CanBeDeactivated))
            {
                this.m_IsActive = value;
                this.OnChanged();
            }
        }
    }

    public override ItemComponentInternals.ItemComponentType Type => ItemComponentInternals.ItemComponentType.Activatable;

    public event Action<bool> StateChanged;

    /// <summary>
    /// This assigns the field directly, so loading a state raises no events. formatVersion is not
    /// used.
    /// </summary>
    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        this.m_IsActive = reader.ReadBoolean();
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(this.m_IsActive);
    }

    /// <summary>
    /// When deactivation is disabled and the item is active, this does nothing.
    /// </summary>
    public void Toggle()
    {
        this.IsActive = !this.IsActive;
    }

    protected override void OnChanged()
    {
        base.OnChanged();
        this.Item.RaiseEvent(new ItemComponentInternals.ItemActivatedEvent { Active = this.IsActive });
        if (this.StateChanged != null)
            this.StateChanged(this.IsActive);
    }
}
