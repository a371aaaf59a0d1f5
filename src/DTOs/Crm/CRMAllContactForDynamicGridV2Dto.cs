/*
 * One contact grid row: six nullable strings carry Persian labels via Display and are marked
 * Visible(true), while the int key is hidden and tagged Pkf; SpName names
 * CRMStpAllContactForDynamicGridV2 on the class.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Dtos.Crm;

using Attributes;

using System.ComponentModel.DataAnnotations;

[SpName("CRMStpAllContactForDynamicGridV2")]
public class CRMAllContactForDynamicGridV2Dto
{
    [Display(Name = "نام")]
    [Visible(true)]
    public string? FullName { get; set; }

    [Display(Name = "کد کاربر")]
    [Visible(true)]
    public string? Code { get; set; }

    [Display(Name = "شهر")]
    [Visible(true)]
    public string? City { get; set; }

    [Display(Name = "گروه ها")]
    [Visible(true)]
    public string? Groups { get; set; }

    [Display(Name = "آدرس")]
    [Visible(true)]
    public string? Address { get; set; }

    [Display(Name = "شماره همراه")]
    [Visible(true)]
    public string? Tels { get; set; }

    /// <summary>
    /// As an int, the key is never null and stays 0 until set.
    /// </summary>
    [Display(Name = "شناسه")]
    [Visible(false)]
    [Pkf(true)]
    public int PKFContact { get; set; }
}
