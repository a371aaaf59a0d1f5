/*
 * One ticket report row, laid out like the contact grid DTO: SpName names CRMstpTicketReport, five
 * nullable string properties are shown with Persian Display labels, and the int key is hidden and
 * tagged Pkf.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Dtos.Crm;

using Attributes;

using System.ComponentModel.DataAnnotations;


[SpName("CRMstpTicketReport")]
public class CrmTicketReportDto
{

    /// <summary>
    /// Listed first here, unlike the contact DTO, where the key comes last; as an int it stays 0
    /// until set.
    /// </summary>
    [Display(Name = "شناسه")]
    [Visible(false)]
    [Pkf(true)]
    public int PkfCrmTicket { get; set; }



    /// <summary>
    /// موضوع تیکت
    /// </summary>
    [Display(Name = "موضوع")]
    [Visible(true)]
    public string? Subject { get; set; } 



    /// <summary>
    /// نام تماس‌گیرنده
    /// </summary>
    [Display(Name = "نام تماس‌گیرنده")]
    [Visible(true)]
    public string? Fullname { get; set; } 



    /// <summary>
    /// تلفن
    /// </summary>
    [Display(Name = "تلفن")]
    [Visible(true)]
    public string? Tel { get; set; } 



    /// <summary>
    /// نوع تیکت
    /// </summary>
    [Display(Name = "نوع تیکت")]
    [Visible(true)]
    public string? TicketTypeTitle { get; set; } 



    /// <summary>
    /// وضعیت
    /// </summary>
    [Display(Name = "وضعیت")]
    [Visible(true)]
    public string? StatusTitle { get; set; } 
}
