// Replacement for the Amplitude analytics SDK: records events and user properties, and prints each of them.
using System;
using System.Collections.Generic;
using System.Text.Json;

public class Amplitude
{
    private static Amplitude instance;

    public static Amplitude Instance => instance ??= new Amplitude();

    public readonly List<(string name, IDictionary<string, object> properties)> Events = new List<(string, IDictionary<string, object>)>();
    public readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();

    public void logEvent(string eventName) => logEvent(eventName, null);

    public void logEvent(string eventName, IDictionary<string, object> eventProperties)
    {
        Events.Add((eventName, eventProperties));
        // The Amplitude SDK uploads events; this stub only keeps each one in Events and prints it,
        // with null properties shown as {}.
        Console.WriteLine($"[amplitude] {eventName} {JsonSerializer.Serialize(eventProperties ?? new Dictionary<string, object>())}");
    }

    public void setUserProperty(string property, object value) =>
        setUserProperties(new Dictionary<string, object> { [property] = value });

    public void setUserProperties(IDictionary<string, object> properties)
    {
        foreach (var property in properties)
            UserProperties[property.Key] = property.Value;
        Console.WriteLine($"[amplitude] user {JsonSerializer.Serialize(properties)}");
    }

    public void addUserProperty(string property, int value) =>
        setUserProperty(property, (UserProperties.TryGetValue(property, out var old) ? Convert.ToInt32(old) : 0) + value);
}
