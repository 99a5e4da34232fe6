using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.DataContract
{
	public interface IValidatableObject
	{
		IEnumerable<ValidationResult> Validate(ValidationContext validationContext);
	}
}
