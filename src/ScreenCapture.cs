/*
 * Takes a framed screenshot. It sets the frame image to the dated sprite and fills in the caption,
 * then renders the screenshot camera into a temporary 1167x1269 texture and reads it back into a
 * Texture2D. The image is encoded as PNG and written to a folder on the desktop, and the plain
 * frame is restored. The camera's target is set back to renderTexture, and the PNG bytes are
 * returned.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ScreenCapture : MonoBehaviour
{
    public RenderTexture renderTexture;
    public Sprite ramkaWithDate;
    public Sprite ramka;
    public Image ramkaImage;
    public Camera screenShotCamera;

    public Text psText;
    public string ps;

    private static readonly string SaveDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + Path.DirectorySeparatorChar + "TheWildEight" + Path.DirectorySeparatorChar;
    public static string ScreenShotName
    {
        get
        {           
            return string.Format("{0}/ralralia_{1}.png",
                                 SaveDirectory,                                 
                                 System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        }
    }

    [ContextMenu("TakeScreenShot")]
    public byte[] ScreenShot()
    {
        ramkaImage.sprite = ramkaWithDate;
        ramkaImage.SetNativeSize();
        psText.text = ps;

        // ReadPixels reads from RenderTexture.active, so the previously active texture is saved
        // and restored around the read.
        RenderTexture rt = RenderTexture.active;
        RenderTexture rt_ = new RenderTexture(1167, 1269, 24);
        screenShotCamera.targetTexture = rt_;
        // The texture has the same size as the render texture and the read rect, so the whole
        // frame is copied.
        Texture2D output = new Texture2D(1167, 1269, TextureFormat.ARGB32, false);

        screenShotCamera.Render();

        RenderTexture.active = rt_;
        output.ReadPixels(new Rect(0, 0, 1167, 1269), 0, 0);
        RenderTexture.active = rt;

        screenShotCamera.targetTexture = renderTexture;

        DestroyImmediate(rt_);
        var png = output.EncodeToPNG();
        // Names differ only by the second, so two shots in one second overwrite each other.
        Directory.CreateDirectory(SaveDirectory);
        File.WriteAllBytes(ScreenShotName, png);

        ramkaImage.sprite = ramka;
        ramkaImage.SetNativeSize();

        return png;
    }
}
