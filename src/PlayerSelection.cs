/*
 * Drives one selectable character model on the selection screen. Clicking the model raises
 * SelectAttempted with its character, and an outside caller reports back through SetViewSelected,
 * which swaps the shader on every cached material and fires animator triggers. Awake caches the
 * materials and takes the first one's shader as the default, so ViewUnselect can restore it later.
 * ItemAttached and ItemDisattach move a prop to an attach point and back; they must be called in
 * that order, because the second uses values the first saves. PlaySound maps short names to sound
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Serialization;

public class PlayerSelection : MonoBehaviour
{
	[SerializeField] private PlayerCharacter m_PlayerCharacter;

	private Shader m_DefaultShader;
	[FormerlySerializedAs("rimLightShader")] [SerializeField] private Shader m_RimLightShader;
	[FormerlySerializedAs("grayscaleShader")] [SerializeField] private Shader m_GrayscaleShader;
	
	[SerializeField]
	[FormerlySerializedAs("attachObject")]
	private Transform m_AttachObject;

	[FormerlySerializedAs("placeToAttach")]
	[SerializeField]
	private Transform m_PlaceToAttach;
	
	private Animator m_Animator;
	private Transform m_DefaultParent;

	private Vector3 m_DefaultPositionAttacheitem;
	private Quaternion m_DefaultQuatAttachedItem;
	
	/// <summary>
	/// Filled once in Awake; ChangeShader skips entries that have become null.
	/// </summary>
	private List<Material> m_AllMaterials = new List<Material>();

    public PlayerCharacter PlayerCharacter
    {
        get { return m_PlayerCharacter; }
    }

    public event Action<PlayerCharacter> SelectAttempted = a => { };


	private void Awake ()
	{
		m_Animator = GetComponent<Animator>();
		foreach(Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			m_AllMaterials.AddRange(renderer.materials);
		}		
		// The first material's shader becomes the default for all materials; with no renderers it
		// stays null.
		var material = m_AllMaterials.FirstOrDefault();
		if(material != null)
			m_DefaultShader = material.shader;
	}
	
	private void Start()
	{
		// The animator gets the character's enum value as a float, e.g. enum value 2 becomes 2.0.
		m_Animator.SetFloat("PlayerIndex",(byte)m_PlayerCharacter);
	}
	
	private void ChangeShader(Shader shader)
	{
		foreach(var material in m_AllMaterials.Where(m => m != null))
		{
			material.shader = shader;
		}
	}

	private void OnMouseUp()
	{
		SelectAttempt();
	}
	
	private void ViewUnselect()
	{
		ChangeShader(m_DefaultShader);
        SetTrigger("Unselect");
	}

    private void ViewSelect(bool byMe)
    {
        // A model selected by this player gets rim light and the Select animation; one selected by
        // someone else only turns gray, with no trigger.
        ChangeShader(byMe ? m_RimLightShader : m_GrayscaleShader);
        if (byMe)
        {
            SetTrigger("Select");
            
        }
    }

    private void SetTrigger(string name)
    {
        // Clearing both triggers first keeps a pending opposite trigger from firing after this
        // one.
        ResetTriggers();
        m_Animator.SetTrigger(name);
    }

    private void ResetTriggers()
    {
        m_Animator.ResetTrigger("Select");
        m_Animator.ResetTrigger("Unselect");
    }

    public void SetViewSelected(bool value, bool byMe)
    {
        if (value)
        {
            ViewSelect(byMe);
        }
        else
        {
            ViewUnselect();
        }
    }
	
	public void SelectAttempt()
	{
        SelectAttempted(m_PlayerCharacter);
	}

    public void ItemAttached()
    {
        // Local position and rotation are saved, not world ones, because they are restored after
        // reparenting back under the same parent.
        m_DefaultPositionAttacheitem = m_AttachObject.localPosition;
        m_DefaultQuatAttachedItem = m_AttachObject.localRotation;
        m_DefaultParent = m_AttachObject.parent;
		m_AttachObject.parent = m_PlaceToAttach;
    }

	public void ItemDisattach()
	{
		m_AttachObject.parent = m_DefaultParent;
		m_AttachObject.localPosition = m_DefaultPositionAttacheitem;
		m_AttachObject.localRotation = m_DefaultQuatAttachedItem;
	}

    public void PlaySound(string _name)
    {
        // Unknown names fall through to default and play nothing.
        switch (_name)
        {
            case "Basic":
                BackgroundSound.instance.PlaySound("CharacterSelect_Basic", 0);
                break;
            case "WilliamOne":
                BackgroundSound.instance.PlaySound("CharacterSelect_WilliamOne", 0);
                break;
            case "WilliamTwo":
                BackgroundSound.instance.PlaySound("CharacterSelect_WilliamTwo", 0);
                break;
            case "Vivian":
                BackgroundSound.instance.PlaySound("CharacterSelect_Vivian", 0);
                break;
            case "Anna":
                BackgroundSound.instance.PlaySound("CharacterSelect_Anna", 0);
                break;
            case "Robin":
                BackgroundSound.instance.PlaySound("CharacterSelect_Robin", 0);
                break;
            case "Step":
                BackgroundSound.instance.PlaySound("CharacterSelect_Step", 0);
                break;
            default:
                break;
        }
    }

}
