/*
 * Exposes PayTblBaseInfo entities at api/v1/payTblBaseInfo through CrudControllerBase, declaring
 * no members of its own.
 */
using Microsoft.AspNetCore.Mvc;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Controllers;

[Route("api/v1/payTblBaseInfo")]
public class PayTblBaseInfoController(AppDbContext context) : CrudControllerBase<PayTblBaseInfo>(context)
{
    
}
