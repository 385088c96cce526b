/*
 * Finds the character currently targeted by Interaction.instance by reading its bestCharacter
 * member, then that object's character member, through reflection. Fields are tried before
 * properties, public or not. A missing member gives null, and any exception from the reads is
 * logged and also gives null, so callers only ever get a Character or null.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace WizardsLuggage
{
    public static class MoonShineTargetFinder
    {
        public static Character GetTarget()
        {
            Interaction interaction = Interaction.instance;
            if (interaction == null || !interaction.hasValidTargetCharacter)
                return null;

            // Read bestCharacter.character through reflection.
            try
            {
                Type interactionType = interaction.GetType();
                object bestCharacterObj = GetMemberValue(interactionType, interaction, "bestCharacter");

                if (bestCharacterObj == null)
                    return null;

                object characterObj = GetMemberValue(bestCharacterObj.GetType(), bestCharacterObj, "character");
                return characterObj as Character;
            }
            catch (Exception ex)
            {
                Debug.LogError("[Moon Shine] Failed to find target: " + ex.ToString());
                return null;
            }
        }

        private static object GetMemberValue(Type type, object instance, string name)
        {
            // Check fields (public or non-public, instance)
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (field != null)
                return field.GetValue(instance);

            // Check properties
            PropertyInfo prop = type.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (prop != null)
                return prop.GetValue(instance, null);

            return null;
        }
    }

}
