/*
 * Same Validate signature as the DataAnnotations interface, but a separate type in this namespace.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace QUAREVIA.Framework.Domain.DataContract
{
	public interface IValidatableObject
	{
		IEnumerable<ValidationResult> Validate(ValidationContext validationContext);
	}
}
