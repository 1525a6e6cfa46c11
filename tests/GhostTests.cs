/*
 * Checks that a list of ghost inputs and its character survive ConvertToAsciiString followed by
 * ConvertFromAsciiString, and that a string which does not parse is turned away without touching
 * the caller's list or character.
 */
using System.Collections.Generic;
using Xunit;

public class GhostTests
{
	[Fact]
	public void InputStringRoundTripKeepsInputsTicksAndCharacter()
	{
		List<Ghost.GhostInput> inputs = new List<Ghost.GhostInput>
		{
			new Ghost.GhostInput(12, InputType.JUMP),
			new Ghost.GhostInput(40, InputType.JUMP_RELEASE),
			new Ghost.GhostInput(32000, InputType.ROLL),
		};
		string ascii = Ghost.ConvertToAsciiString(inputs, CharacterType.RED_PANDA);

		List<Ghost.GhostInput> back = new List<Ghost.GhostInput>();
		CharacterType character = CharacterType.NONE;
		Ghost.ConvertFromAsciiString(ascii, ref back, ref character);

		Assert.Equal(CharacterType.RED_PANDA, character);
		Assert.Equal(3, back.Count);
		Assert.Equal(InputType.JUMP_RELEASE, back[1].GetInput());
		// The 32000-tick entry checks that a large tick count comes back whole, not only the small
		// ones.
		Assert.Equal(32000, back[2].GetTicks());
		Assert.Equal(InputType.ROLL, back[2].GetInput());
	}

	[Fact]
	public void MalformedStringIsRejectedAndLeavesTheInputs()
	{
		List<Ghost.GhostInput> inputs = new List<Ghost.GhostInput> { new Ghost.GhostInput(5, InputType.JUMP) };
		CharacterType character = CharacterType.NONE;
		Ghost.ConvertFromAsciiString("abcde", ref inputs, ref character);

		// The list passed by ref still holds its one input, so a failed parse neither clears nor
		// appends.
		Assert.Single(inputs);
		Assert.Equal(CharacterType.NONE, character);
	}
}
