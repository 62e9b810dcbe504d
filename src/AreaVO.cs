/*
 * An area's number, whether it is owned, and its levels.
 */
using System.Collections.Generic;

public class AreaVO {
	public int number;
	public bool owned;
	public List<LevelVO> levels_library = new List<LevelVO>();
}
