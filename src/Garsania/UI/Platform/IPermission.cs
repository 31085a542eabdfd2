/*
 * Checks whether one permission is held, or requests several with a reason and optional outcome
 * callbacks.
 */
using System;

namespace Garsania.UI.Platform
{
    public interface IPermission
    {
        bool CanDo(Permissions permission);
        void RequestPermission(Permissions[] permissions, string reason, Action success = null, Action denied = null);
    }
}
