/*
 * Carries no data; the event alone signals that Configuration was reloaded or saved.
 */
using System;

namespace SolbeZo.Core.Configuration
{
    public class ConfigurationChangedEventArgs : EventArgs
    {
    }
}
