/*
 * Plain data holders for authentication cookies (name, value, expiry and a separate revalidation
 * expiry), plus an array wrapper.
 */
using System;

namespace SolnoLin
{
    public class MelrorenUserAuthCookie
    {
        public string CookieName;
        public string CookieValue;
        public DateTime CookieExpiration;
        public DateTime RevalidationExpiration;
    }

    public class MelrorenUserAuthCookies
    {
        public MelrorenUserAuthCookie[] Cookies;
    }
}
