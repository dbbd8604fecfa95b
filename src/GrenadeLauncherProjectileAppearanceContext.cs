using System.Collections.Generic;
using UnityEngine;

namespace GrenadeLauncherMod
{
    /// <summary>
    /// The appearance of the grenades that the shot on the stack spawns: a tint, or null for the
    /// launcher's own look. Nested shots each push their own.
    /// </summary>
    internal static class GrenadeLauncherProjectileAppearanceContext
    {
        private static readonly Stack<Color?> appearances = new Stack<Color?>();

        internal static Color? Current => appearances.Count > 0 ? appearances.Peek() : null;

        internal static void Enter(Color? appearance) => appearances.Push(appearance);

        /// <summary>An extra Exit does nothing.</summary>
        internal static void Exit()
        {
            if (appearances.Count > 0) appearances.Pop();
        }
    }
}
