/*
 * Plays the first ending for players who enter the trigger. Every instance turns entering players
 * into ragdolls. For the locally controlled player it also pushes the body gently downward,
 * switches to space, plays ending music and stores the weapon. After 15 seconds it blurs the
 * screen, restores the weapon, counts the achievement and ends the game.
 */
using System;
using System.Collections;
using UnityEngine;

public class Ending1 : Terminal
{
	private void OnTriggerEnter(Collider other)
    {
        Player component = other.GetComponent<Player>();
        if (component == null)
        {
            return;
        }
        // Started for every entering player. Only the local authority waits the 15 seconds and
        // runs End, while other instances turn on the ragdoll at once.
        StartCoroutine(SetRagdollOn(component));
        if (component.HasAuthority)
        {
                component.breath.Stop();
                this.Ragdoll(component);
                component.AuthChangeEnvironment(PlayerEnv.Space);
                this.Float(component);
        }
    }
    private void Ragdoll(Player player)
    {
        Rigidbody component = player.GetComponent<Rigidbody>();
        component.useGravity = false;
        component.isKinematic = false;
        component.velocity = Vector3.zero;
        // Scaling by 10 does not change the direction after normalizing. The y part is forced to
        // zero or below, so the drift never points up. Example: (0.2, 0.5, -0.1) becomes (2, -5,
        // -1), which normalizes to about (0.37, -0.91, -0.18), then is multiplied by a speed from
        // 0.5 to 1.
        Vector3 vector = UnityEngine.Random.insideUnitSphere * 10f;
        Vector3 a = new Vector3(vector.x, -Mathf.Abs(vector.y), vector.z);
        component.velocity = a.normalized * UnityEngine.Random.Range(0.5f, 1f);
    }
    private void Float(Player Player)
    {
        if (!Player.HasAuthority)
        {
            return;
        }
        BackgroundMusic.Instance.PlayEndingMusic("Ending");
        Player.Control.TrySetFloat("AttackAnimType", UnityEngine.Random.Range(0f, 1f));
        Player.Control.AuthSetTrigger("FloatInSpace");
        Player.Control.enabled = false;
        // The weapon is removed from the slot, and a new one-count Item with the same id is kept
        // so End can equip it again.
        Item I = Player.equipment.AuthPop(ItemType.Weapon, DoubleSlotType.None);
        if (I != null)
        {
            this.m_EquippedItem = new Item(I.id, 1);
        }
    }
    private IEnumerator SetRagdollOn(Player Player)
    {
        if (Player.HasAuthority)
        {
            yield return new WaitForSeconds(8f);
            BrandNewUI.CameraMovement.instance.GlobalVignetteActive = true;
            yield return new WaitForSeconds(7f);
            Player.GetComponentInChildren<Animator>().enabled = false;
            StartCoroutine(End(Player));
        }
            Player.GetComponent<Ragdoll>().Active(true);
            Player.GetComponent<Rigidbody>().drag = 10f;
            Player.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
            yield break;
    }
    private IEnumerator End(Player Player)
    {
        Colorful.GaussianBlur blur = BrandNewUI.CameraMovement.instance.GetComponent<Colorful.GaussianBlur>();
        blur.enabled = true;
        blur.Passes = 10;
        // Blur amount rises from 0 to 1 over about 20 seconds. After that, downscaling rises from
        // 1 to 6 over about 4.5 seconds, with the clamp holding the last step at 6.
        float count = 0f;
        while (count < 1f)
        {
            blur.Amount = Mathf.Lerp(0f, 1f, count);
            count += Time.deltaTime / 20f;
            yield return new WaitForEndOfFrame();
        }
        count = 0f;
        while (count < 1f)
        {
            blur.Downscaling = Mathf.Lerp(1f, 6f, Mathf.Clamp01(count));
            count += Time.deltaTime / 4.5f;
            yield return new WaitForEndOfFrame();
        }
        BrandNewUI.CameraMovement.instance.GlobalVignetteActive = false;
        yield return new WaitForSeconds(12f);
        if (m_EquippedItem != null)
            Player.equipment.AuthEquip(m_EquippedItem, DoubleSlotType.None);
        Player.SteamAchievements.UpdateCounter(AchievementType.ENDING1, 1, AchievementUpdateType.Increase);
        Locator.ObjectCreator.FinalLaboratorySystem.TriggerEndGameLocal();
    }
    private Item m_EquippedItem;
}
