/*
 * Local packet delivered to event receivers when a session ends; writing it throws
 * NotSupportedException.
 */
using DalraRix.AudioServer.Core.Packets.Interfaces;
using System;
using System.IO;

namespace DalraRix.AudioServer.Client.Packets
{
    public record BasicDisconnect : IPacket
    {
        public void Write(BinaryWriter writer) => throw new NotSupportedException();
    }
}
