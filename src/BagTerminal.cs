/*
 * Turns a bag into a usable terminal. Activating it on the authority side drops the loot, plays a
 * sound and makes the terminal non-active, while the visual side plays the open animation.
 */
using System;
using Transport;
using UnityEngine;

[RequireComponent(typeof(Bag))]
public class BagTerminal : Terminal
{
	private Animator m_Animator;

	private Bag m_Bag;

	protected override void Awake()
	{
		base.Awake();
		m_Animator = GetComponent<Animator>();
		m_Bag = GetComponent<Bag>();
	}

	protected override void AuthPerformActive(KeyValueStorage.UID sender)
	{
		base.AuthPerformActive(sender);
		// Bag ids containing "Residues" drop every item and play the shelter sound instead.
		m_Bag.CmdDropLoot(m_Bag.id.Contains("Residues"));
		Sound.CmdPlay((!m_Bag.id.Contains("Residues")) ? "BagOpen" : "ShelterResidues", 10f, true);
		AuthSetState(TerminalState.NonActive);
		AuthPerform();
	}

	protected override void VisualPerformActive(KeyValueStorage.UID sender)
	{
		base.VisualPerformActive(sender);
		m_Animator.SetTrigger("Open");
	}
}
