/*
 * Path modifiers provide a Priority, input and output ModifierData flags, and three hooks that
 * each take a Path.
 */
using UnityEngine;

namespace Pathfinding {
	public interface IPathModifier {
		int Priority { get; set; }
		
		ModifierData input { get; }
		ModifierData output { get; }
		
		void ApplyOriginal ( Path p );
		
		void Apply ( Path p, ModifierData source );
	  
		void PreProcess (Path p);
	}
}
