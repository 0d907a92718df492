/*
 * Empty EventArgs subclass; it carries no data, so it only marks that the event occurred.
 */
using System;

namespace com.welvinor.taltalix.managers
{
    public sealed class AvatarCreatedEventArgs : EventArgs
    {
    }
}
