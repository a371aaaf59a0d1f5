/*
 * Exposes the inherited CRUD endpoints for GenFormGrid rows under api/v1/genFormGrid and adds no
 * behaviour.
 */
using Microsoft.AspNetCore.Mvc;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Controllers
{
    [Route("api/v1/genFormGrid")]
    public class GenFormGridController(AppDbContext context) : CrudControllerBase<GenFormGrid>(context);
}
