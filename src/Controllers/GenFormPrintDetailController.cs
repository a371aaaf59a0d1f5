/*
 * Exposes GenFormPrintDetail rows at api/v1/genFormPrintDetail using only what CrudControllerBase
 * provides, adding no members of its own.
 */
using Microsoft.AspNetCore.Mvc;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Controllers;
[Route("api/v1/genFormPrintDetail")]
public class GenFormPrintDetailController(AppDbContext context) : CrudControllerBase<GenFormPrintDetail>(context)
{
}
