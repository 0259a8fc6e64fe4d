/*
 * Bundles a dialogue event with its file name, the file's lines, a start line and a speaker. Every
 * field is readonly and set once in the constructor, which stores the list reference as given.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Owlboy.GameEvents;

namespace Owlboy.ScreenManagement
{
	public class FileDialogueInfo
	{
		public readonly DialogueEvent dialogueEvent;
		public readonly string fileName;
		public readonly List<string> originalLines;
		public readonly string speaker;
		public readonly int startLine;

		public FileDialogueInfo(DialogueEvent dialogueEvent, string fileName, List<string> originalLines, int startLine, string speaker)
		{
			this.dialogueEvent = dialogueEvent;
			this.fileName = fileName;
			this.originalLines = originalLines;
			this.startLine = startLine;
			this.speaker = speaker;
		}
	}
}
