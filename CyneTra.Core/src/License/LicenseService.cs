using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace CyneTra.Core.License;

/// <summary>
/// Client of the floating-licence server named by LicenseInfo.ServerUrl: validates the sign-in
/// token, authorizes the endpoints, checks licences in and logs out. Any failure to reach the
/// server or a refusal counts as not signed in.
/// </summary>
public class LicenseService
{
    private static LicenseService m_pService;
    private static readonly HttpClient m_pClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    public FloatingLicenseInfo LicenseInfo { get; set; }

    public static LicenseService GetInstance()
    {
        return m_pService ??= new LicenseService { LicenseInfo = FloatingLicenseInfo.ReadData() };
    }

    /// <summary>The signed-in user with the licences checked out, or null when the server refuses the token.</summary>
    public User ValidateToken(string sToken)
    {
        if (string.IsNullOrEmpty(sToken)) return null;
        string sBody = Send(HttpMethod.Get, "api/auth/validate", sToken, null);
        return sBody == null ? null : JsonConvert.DeserializeObject<User>(sBody);
    }

    public bool AuthorizeEndPoints()
    {
        return Send(HttpMethod.Post, "api/auth/authorize", LicenseInfo?.Token, null) != null;
    }

    public bool CheckInLincese(string sUserId, ProductType nProductId)
    {
        return Send(HttpMethod.Post, "api/license/checkin", LicenseInfo?.Token, new { UserId = sUserId, ProductId = nProductId }) != null;
    }

    public bool Logout()
    {
        return Send(HttpMethod.Post, "api/auth/logout", LicenseInfo?.Token, null) != null;
    }

    /// <summary>The response body, or null when the server can't be reached or answers with an error.</summary>
    private string Send(HttpMethod pMethod, string sPath, string sToken, object pContent)
    {
        try
        {
            var pBase = new Uri((LicenseInfo ?? FloatingLicenseInfo.ReadData()).ServerUrl);
            var pRequest = new HttpRequestMessage(pMethod, new Uri(pBase, sPath));
            if (!string.IsNullOrEmpty(sToken))
                pRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", sToken);
            if (pContent != null)
                pRequest.Content = new StringContent(JsonConvert.SerializeObject(pContent), Encoding.UTF8, "application/json");
            using HttpResponseMessage pResponse = m_pClient.SendAsync(pRequest).GetAwaiter().GetResult();
            if (!pResponse.IsSuccessStatusCode) return null;
            return pResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }
        catch (Exception)
        {
            return null;
        }
    }
}
