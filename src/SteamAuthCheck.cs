/*
 * Starts a Steam authentication session for the local user against their own Steam ID, once the
 * Steam API initializes. The result is logged and published as rich presence. OnEnable registers a
 * handler for the validation response, which logs the outcome and copies the persona name into
 * Profile.netNick.
 */
using UnityEngine;
using Steamworks;


public class SteamAuthCheck : MonoBehaviour
{
    private EBeginAuthSessionResult ret;
    byte[] m_Ticket;
    uint m_pcbTicket;
    HAuthTicket m_HAuthTicket;
    protected Callback<ValidateAuthTicketResponse_t> m_ValidateAuthTicketResponse;

    public void Start()
    {
        if (SteamAPI.Init())
            BeginSteamAuthCheck();
    }

    public void BeginSteamAuthCheck()
    {
        // The buffer holds up to 1024 bytes. m_pcbTicket receives the length actually written.
        m_Ticket = new byte[1024];
        m_HAuthTicket = SteamUser.GetAuthSessionTicket(m_Ticket, 1024, out m_pcbTicket);
        // Only the filled length is passed, so unused buffer bytes are not sent.
        ret = SteamUser.BeginAuthSession(m_Ticket, (int)m_pcbTicket, SteamUser.GetSteamID());
        print("SteamUser.BeginAuthSession(m_Ticket, " + (int)m_pcbTicket + ", " + SteamUser.GetSteamID() + ") - " + ret);
        SteamFriends.SetRichPresence("SteamAuthTicketResult", ret.ToString());
    }

    private void OnEnable()
    {
        // The callback is kept in a field so the registration stays referenced while the component
        // lives.
        m_ValidateAuthTicketResponse = Callback<ValidateAuthTicketResponse_t>.Create(new Callback<ValidateAuthTicketResponse_t>.DispatchDelegate(OnValidateAuthTicketResponse));
    }

    private void OnValidateAuthTicketResponse(ValidateAuthTicketResponse_t pCallback)
    {
        Debug.Log("[" + ValidateAuthTicketResponse_t.k_iCallback + " - ValidateAuthTicketResponse] - " + pCallback.m_SteamID + " -- " + pCallback.m_eAuthSessionResponse + " -- " + pCallback.m_OwnerSteamID);
        Profile.netNick = SteamFriends.GetPersonaName();
    }
}
