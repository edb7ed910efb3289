/*
 * Factory contract building an entity of one type from a DTO of another.
 */
namespace RapidServiceRequest.Data
{
    public interface IFromDto<TEntity, TDto>
    {
        TEntity CreateFromDto(TDto dto);
    }
}
