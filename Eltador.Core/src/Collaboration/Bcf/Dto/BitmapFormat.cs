using System;
using System.CodeDom.Compiler;

namespace Eltador.Collaboration.Bcf.Dto
{
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	public enum BitmapFormat
	{
		PNG = 0,
		JPG = 1
	}
}
