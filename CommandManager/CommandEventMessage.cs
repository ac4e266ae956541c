/*
 * Carries command lifecycle notifications through the event manager. Each message holds the
 * command and one of three lifecycle states, and it takes its topic string from that state so that
 * subscribers can filter on it. Messages are never merged. Equality combines base equality with
 * the command and the state, and a clone shares the same Command object.
 */
using System;
using EventManager;

namespace CommandManager {
  public enum CommandManagementEventType {
    CommandStarted,
    CommandEnded,
    CommandCanceled
  }

  public class CommandEventMessage : Message {
    public Command Command { get; set; }
    public CommandManagementEventType EventType { get; set; }

    public CommandEventMessage(
      CommandManagementEventType eventType, Command command)
        : base("") {
      EventType = eventType;
      Command = command;
      // Each state maps to the topic of the same name, so CommandEnded yields "CommandEnded".
      switch (eventType) {
        case CommandManagementEventType.CommandStarted:
          Topic = "CommandStarted";
          break;
        case CommandManagementEventType.CommandEnded:
          Topic = "CommandEnded";
          break;
        case CommandManagementEventType.CommandCanceled:
          Topic = "CommandCanceled";
          break;
      }
    }

    /// <summary>
    /// All three join members refuse merging, so each lifecycle message is delivered on its own.
    /// </summary>
    public override bool IsJoinable() {
      return false;
    }

    public override bool CanJoin(Message newMessage) {
      return false;
    }

    public override void Join(Message newMessage) {
      return;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) {return false;}
      return ReferenceEquals(this, obj) || Equals(obj as CommandEventMessage);
    }

    public override object Clone() {
      return new CommandEventMessage(EventType, Command);
    }

    public bool Equals(CommandEventMessage other) {
      if (ReferenceEquals(null, other)) {return false;}
      if (ReferenceEquals(this, other)) {return true;}
      return base.Equals(other)
        && Equals(other.Command, Command)
        && Equals(other.EventType, EventType);
    }

    public override int GetHashCode() {
      return ((Command != null
        ? Command.GetHashCode() : 0) * 397) ^ EventType.GetHashCode();
    }

    public override string ToString() {
      return string.Empty;
    }
  }
}
