/*
 * Reports whether the folder above the game data holds a valid RSA signature over the executable,
 * and whether a beta marker file is there. CheckCheatSignature caches the result of
 * DoCheckCheatSignature in a static nullable, so the files are read and verified at most once per
 * run.
 */
using KeyValueStorage;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

internal static class BuildProperties
{
    public enum CheatSignature
    {
        NoSignature,
        SignatureIncorrect,
        SignatureCorrect
    }

    private const string PUBLIC_KEY = "<RSAKeyValue><Modulus>hddb7mp5pKxBe8m1OI2TNXIetHKX10TxWVnn+u7aMrmmzf1ZPFypTQthPwCQS27il+Qzt6Dw/WpjRLP00uW0dMXqChCdj0yydV5YBGiSX1J7sj+L5hIav7eeU/b6/1yuLYhdWycpk3VshjDpgqOmGeW++VahfW3pOY6hjQbm78E=</Modulus><Exponent>EQ==</Exponent></RSAKeyValue>";

    public const string EXECUTABLE_FILENAME = "wildeight.exe";

    public const string SIGNATURE_FILENAME = "signature.bin";

    /// <summary>
    /// Null until the first CheckCheatSignature call; after that it keeps that result, so adding or
    /// removing the signature file later has no effect.
    /// </summary>
    private static CheatSignature? lastCheatCheck;

    public static CheatSignature CheckCheatSignature()
    {
        if (!lastCheatCheck.HasValue)
        {
            lastCheatCheck = DoCheckCheatSignature();
        }
        return lastCheatCheck.Value;
    }

    private static CheatSignature DoCheckCheatSignature()
    {
        // Application.dataPath is the player's data folder; ".." steps to its parent, where the
        // executable and the signature are looked for.
        string text = Path.Combine(Application.dataPath, "..");
        string text2 = Path.Combine(text, "signature.bin");
        if (!File.Exists(text2))
        {
            return CheatSignature.NoSignature;
        }
        byte[] signature = File.ReadAllBytes(text2);
        // The executable is read only once a signature file exists; if the executable is absent,
        // ReadAllBytes throws instead of returning a result.
        byte[] data = File.ReadAllBytes(Path.Combine(text, "wildeight.exe"));
        using (RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider())
        {
            rSACryptoServiceProvider.FromXmlString("<RSAKeyValue><Modulus>hddb7mp5pKxBe8m1OI2TNXIetHKX10TxWVnn+u7aMrmmzf1ZPFypTQthPwCQS27il+Qzt6Dw/WpjRLP00uW0dMXqChCdj0yydV5YBGiSX1J7sj+L5hIav7eeU/b6/1yuLYhdWycpk3VshjDpgqOmGeW++VahfW3pOY6hjQbm78E=</Modulus><Exponent>EQ==</Exponent></RSAKeyValue>");
            // VerifyData hashes the whole executable with SHA-1 and checks that hash against the
            // signature using the embedded public key.
            if (!rSACryptoServiceProvider.VerifyData(data, new SHA1CryptoServiceProvider(), signature))
            {
                return CheatSignature.SignatureIncorrect;
            }
            return CheatSignature.SignatureCorrect;
        }
    }

    public static bool CheckBeta()
    {
        // Only the file's presence counts; its content is never read.
        string path = Path.Combine(Path.Combine(Application.dataPath, ".."), "beta_version.txt");
        return File.Exists(path);
    }
}
