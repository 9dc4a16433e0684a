/*
 * Defines the callback signature used to report progress messages with a position and count.
 */
namespace TalbeNor.Radia.Server.LogFiles
{
    public delegate void ServerLogProgress(string message, int position, int count);
}
