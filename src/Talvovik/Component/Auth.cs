/*
 * Provides the IAuth entry points by forwarding to the inherited AuthImpl login and logout
 * methods, which register the delegate and report back through it.
 */
namespace Talvovik.Component
{
    using CaldaNix.Internal;
    using CaldaNix.Internal.Protocol;
    using CaldaNix.Internal.Network;
    using static CaldaNix.Internal.TalvovikUtil;

    using System.Collections.Generic;

    internal class Auth : AuthImpl, IAuth
    {
        /// <summary>
        /// Only FACEBOOK and GUEST start a login here; any other type returns without calling the
        /// callback, while LoginWithAccessToken sends every type to HspLogin.
        /// </summary>
        public void Login(LoginType loginType, IDictionary<string, string> datas, OrangeDelegate callback)
        {
            switch (loginType)
            {
                case LoginType.FACEBOOK:
                    HspLogin(loginType, datas, callback);
                    break;
                case LoginType.GUEST:
                    HspGuestLogin(callback);
                    break;
            }
        }

        public void LoginWithAccessToken(LoginType loginType, IDictionary<string, string> datas, OrangeDelegate callback)
        {
            HspLogin(loginType, datas, callback);
        }

        public void TestLogin(string uuid, OrangeDelegate callback)
        {
            HspGuestLogin(callback, uuid);
        }

        public void Logout(OrangeDelegate callback)
        {
            HspLogout(callback);
        }
    }
}
