/*
 * Exposes the inherited CRUD endpoints for GenFormFilter rows under api/v1/genFormFilterCRUD and
 * adds nothing of its own.
 */
using Microsoft.AspNetCore.Mvc;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Controllers
{
    [Route("api/v1/genFormFilterCRUD")]
    public class GenFormFilterCRUDController(AppDbContext context) : CrudControllerBase<GenFormFilter>(context);
}
