/*
 * Plays the third ending. The local player who enters is turned to face this trigger over about 3
 * seconds, and a timed popup dialogue starts. The terminal is then performed with that player as
 * sender. On each instance the perform blocks the local player, hands the camera to cameraHolder
 * and starts the scene animation. After 20 seconds a blur fades in while the camera rises, and
 * then the achievement is counted and the game ends.
 */
using System.Collections;
using UnityEngine;
using M4Lab;
using NetObjects;

public class Ending3 : Terminal
{
    private void OnTriggerEnter(Collider coll)
    {
        Player pl = coll.GetComponent<Player>();
        if (coll != null && pl != null && pl.HasAuthority)
        {
            StartCoroutine(Rotate(pl));
            StartCoroutine(sayHelp());
            SendSetStateCmd(TerminalState.Active);
            // Sending the player's UID lets VisualPerformActive place the player's speech popup
            // above that player.
            Perform(pl.UID); 
        }
    }
    protected override void VisualPerformActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformActive(sender);
        
        // Everything here, including the camera sequence that ends the game, runs only when
        // cameraHolder is assigned.
        if (cameraHolder != null)
        {
            Player p = null;
            // Stops at the first Player this instance has authority over, which is the local
            // player.
            foreach (PlayerInfo playerInfo in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
            {
                p = Locator.ObjectCreator.Get<Player>(playerInfo.PlayerUID);
                if (p != null && p.HasAuthority) break;
            }
            NetBehaviour pl = Locator.ObjectCreator.Get(sender);
            if (pl != null)
            {
                // Moves the player's popup source 2 units above the player who entered, so the
                // dialogue appears over them.
                player.transform.position = pl.transform.position + (Vector3.up * 2);
            }
            p.Control.AuthSetBlockRotation(true);
            p.Control.AuthSetCanMove(MoveBlocker.Ending, false);
            BrandNewUI.CameraMovement.instance.targetNotPlayer = true;
            BrandNewUI.CameraMovement.instance.targetTransform = cameraHolder;
            BackgroundMusic.Instance.StopMusic(false);
            sonAndFather.SetTrigger("Start");  
            StartCoroutine(CamereShit());
        }
    }
    private IEnumerator Rotate(Player p)
    {
        float count = 0;
        Quaternion old = p.transform.rotation;
        while (count < 1)
        {
            p.transform.rotation = Quaternion.Lerp(old, transform.rotation, count);
            // Slerps nothing: a linear blend from the old rotation to this trigger's rotation that
            // reaches it after about 3 seconds.
            count += Time.deltaTime / 3;
            yield return new WaitForEndOfFrame();
        }
    }
    private IEnumerator CamereShit()
    {
        yield return new WaitForSeconds(20f);
        float count = 0;
        Colorful.GaussianBlur blur = BrandNewUI.CameraMovement.instance.GetComponent<Colorful.GaussianBlur>();
        blur.enabled = true;
        blur.Passes = 10;
        Vector3 oldpos = cameraHolder.position;
        // Over about 20 seconds the blur goes from 0 to 1 while the camera holder rises 10 units
        // from where it started. Downscaling then goes from 1 to 6 over about 4.5 seconds.
        while (count < 1)
        {
            blur.Amount = Mathf.Lerp(0, 1, count);
            cameraHolder.position = new Vector3(oldpos.x, Mathf.Lerp(oldpos.y, oldpos.y+10, count), oldpos.z);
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
        
        Player p = null;
        foreach (PlayerInfo playerInfo in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
        {
            p = Locator.ObjectCreator.Get<Player>(playerInfo.PlayerUID);
            if (p != null && p.HasAuthority) break;
        }

        p.SteamAchievements.UpdateCounter(AchievementType.ENDING3, 1, AchievementUpdateType.Increase);
        Locator.ObjectCreator.FinalLaboratorySystem.TriggerEndGameLocal();
    }
    public Animator sonAndFather;
    public Transform cameraHolder;
    public M4LabMegafon dad;
    public M4LabMegafon son;
    public M4LabMegafon player;
    private IEnumerator sayHelp()
    {
        // The popups land at about 2, 4, 8.5, 10.5 and 15.5 seconds after entry, and the last one
        // at 18.5 seconds.
        yield return new WaitForSeconds(2f);
        son.ShowPopup("Dialog:M3Endings:BoyDad_1", 2f);
        yield return new WaitForSeconds(2f);
        player.ShowPopup("Dialog:M3Endings:BoyDad_2", 2f);
        yield return new WaitForSeconds(4.5f);
        son.ShowPopup("Dialog:M3Endings:BoyDad_3", 2f);
        yield return new WaitForSeconds(2f);
        player.ShowPopup("Dialog:M3Endings:BoyDad_4", 2f);
        yield return new WaitForSeconds(5f);
        dad.ShowPopup("Dialog:M3Endings:BoyDad_5", 2f);
        yield return new WaitForSeconds(3f);
        int count = 0;
        // Counts players that have a spawned Player object. With more than one, the last line uses
        // the multiplayer variant.
        foreach (PlayerInfo playerInfo in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
        {
            if (Locator.ObjectCreator.Get<Player>(playerInfo.PlayerUID) != null)
            {
                count++;
            }
        }
        if (count > 1)
        {
            player.ShowPopup("Dialog:M3Endings:BoyDad_7", 2f);
        }
        else
        {
            player.ShowPopup("Dialog:M3Endings:BoyDad_6", 2f);
        }
        BackgroundMusic.Instance.PlayEndingMusic("Ending");
        yield break;
    }
}
