using System.Collections.Generic;

namespace Talvovik
{
    /// <summary>
    /// Signs the player in and out. Each outcome is reported once through the callback.
    /// </summary>
    public interface IAuth
    {
        void Login(LoginType loginType, IDictionary<string, string> datas, OrangeDelegate callback);

        void LoginWithAccessToken(LoginType loginType, IDictionary<string, string> datas, OrangeDelegate callback);

        void TestLogin(string uuid, OrangeDelegate callback);

        void Logout(OrangeDelegate callback);
    }
}
