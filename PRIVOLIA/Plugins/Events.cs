/*
 * Declares the handler signatures for plugin events. Each delegate takes the raising object plus
 * one event-argument type, so an event declared with it can only pass that argument type to
 * subscribers.
 */
using System;

namespace PRIVOLIA.Plugins
{
    public delegate void SkinInfoEventHandler(object sender, SkinInfoEventArgs e);
    public delegate void ChangeFormStateEventHandler(object sender, ChangeFormStateEventArgs e);
    /// <summary>
    /// The two scroll delegates use separate argument types, so one handler method cannot serve
    /// both events.
    /// </summary>
    public delegate void ScrollZoneEventHandler(object sender, ScrollZoneEventArgs e);
    public delegate void ScrollEnableEventHandler(object sender, ScrollEnableEventArgs e);
    /// <summary>
    /// Command handlers come as a Sending and Sent pair with distinct argument types, so each stage
    /// needs its own handler.
    /// </summary>
    public delegate void CommandSendingEventHandler(object sender, CommandSendingEventArgs e);
    public delegate void CommandSentEventHandler(object sender, CommandSentEventArgs e);
    public delegate void HighLightedEventHandler(object sender, HighLightedEventArgs e);
    public delegate void PredictedWordEventHandler(object sender, PredictedWordEventArgs e);
    /// <summary>
    /// Key events follow the same Sending and Sent pairing as commands, again with a separate
    /// argument type per stage.
    /// </summary>
    public delegate void KeySendingEventHandler(object sender, KeySendingEventArgs e);
    public delegate void KeySentEventHandler(object sender, KeySentEventArgs e);
    public delegate void MinimizeEventHandler(object sender, MinimizeEventArgs e);
    public delegate void MenuOpenEventHandler(object sender, MenuOpenEventArgs e);
    public delegate void ModeChangedEventHandler(object sender, ModeChangedEventArgs e);
    public delegate void LaunchAppEventHandler(object sender, LaunchAppEventArgs e);
    public delegate void PointerDeviceEventHandler(object sender, PointerDeviceEventArgs e);
    public delegate void FadingEventHandler(object sender, FadingEventArgs e);
    public delegate void ZoomActionEventHandler(object sender, ZoomActionEventArgs e);
    /// <summary>
    /// This generic delegate takes its type parameter name from KeyHookEventArgs, so inside it that
    /// name is a type parameter, not a class.
    /// </summary>
    public delegate void EventHandler<KeyHookEventArgs>(object sender, KeyHookEventArgs e);

}
