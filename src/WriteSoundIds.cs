/*
 * Generates the SoundId enum source file from the sound groups: one member per SoundEffect, with
 * the formatted UniqueName as the member name and UniqueSoundId as its value. The file path is
 * built from Application.dataPath, the file is truncated first, and then the lines are appended
 * one by one. Entries without a UniqueName are skipped with a warning.
 */
using UnityEngine;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System;

public class WriteSoundIds : MonoBehaviour {

    const string FileLocationInAssets = "/Scripts/AlvaRia/Sound/";

    public static void WriteSoundIdEnums(List<SoundEffectGroup> soundEffectGroups) {

        if(soundEffectGroups == null) {
            Debug.LogWarning("Unable to write SoundId-Enums, given Sound-List is null!");
            return;
        }

        string dataPath = Application.dataPath;
        string scriptPath = dataPath + FileLocationInAssets + "SoundIds.cs";

        List<string> fixedValues = new List<string>();
        fixedValues.Add("public enum SoundId {");

        foreach (SoundEffectGroup soundGroup in soundEffectGroups) {

            foreach(SoundEffect sound in soundGroup.Sounds) {
                if(String.IsNullOrEmpty(sound.UniqueName)) {
                    Debug.LogWarning("Unable to add SoundId " + sound.UniqueSoundId + " to SoundId-Enums, because 'UniqueName' is null!");
                    continue;
                }
                string id = "\t" + FormatEnumName(sound.UniqueName) + " = " + sound.UniqueSoundId;
                id += ",";
                fixedValues.Add(id);
            }

        }
        
        // Drops the comma from the last member; with no members the last line is the enum header,
        // which has no comma, so nothing changes.
        fixedValues[fixedValues.Count - 1] = fixedValues.Last().Replace(",", string.Empty);
        fixedValues.Add("}");

        // File.Create truncates an existing file; disposing the returned stream right away
        // releases the handle so AppendAllText can open the file.
        using (File.Create(scriptPath)) {
        }; //clear file

        foreach (string value in fixedValues) {
            File.AppendAllText(scriptPath, value + Environment.NewLine);
        }
    }

    private static string FormatEnumName(string enumName) {
        // Splits on dots, spaces and underscores, then upper-cases the first letter of each piece
        // and joins them. "ui.button_click" becomes "UiButtonClick"; empty pieces from repeated
        // separators add nothing.
        string[] parts = enumName.Split(new[] { '.', ' ', '_' });

        for (int i = 0; i < parts.Length; i++) {
            if (String.IsNullOrEmpty(parts[i])) {
                continue;
            }
            string part = parts[i];
            parts[i] = Char.ToUpper(part[0]) + (part.Length > 1 ? part.Substring(1, part.Length - 1) : string.Empty);
        }

        string combName = string.Empty;
        for (var i = 0; i < parts.Length; i++) {
            combName += parts[i];
        }

        return combName;
    }
   

}
