/*
 * Lets a user pick a calendar date through three TextMeshPro dropdowns and returns it as a
 * DateTime. Each dropdown's selected index maps straight to a value: the year index points into
 * the years list, and the month and day indexes are one less than the month and day. Year and
 * month options must already be filled, for example by one of the preload methods, before a date
 * is read or set. The day options are rebuilt whenever the year or month changes, so their count
 * matches that month's length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class DatePicker : MonoBehaviour
{
    public TMP_Dropdown dayDropdown;
    public TMP_Dropdown monthDropdown;
    public TMP_Dropdown yearDropdown;

    /// <summary>
    /// These values are captured once, when the component is created, so a picker that stays alive
    /// past midnight keeps preselecting the earlier day.
    /// </summary>
    private int currentYear = DateTime.Now.Year;
    private int currentMonth = DateTime.Now.Month;
    private int currentDay = DateTime.Now.Day;

    /// <summary>
    /// Holds 2024 through the current year, inclusive, since the count is the current year minus
    /// 2023; the year dropdown index is an index into this list.
    /// </summary>
    private List<int> years = new List<int>(System.Linq.Enumerable.Range(2024, DateTime.Now.Year - 2023));
    public bool preselectCurrentDay = true;
    public bool preselectFirstDayCurrentMonth = false;

    /// <summary>
    /// If both flags are set, the second preload runs last and leaves the first day of the month
    /// selected.
    /// </summary>
    private void OnEnable()
    {
        if (preselectCurrentDay)
        {
            PreloadCurrentDate();
        }

        if (preselectFirstDayCurrentMonth)
        {
            PreloadFirstDayOfCurrentMonth();
        }
    }

    public void PreloadCurrentDate()
    {
        PopulateYearDropdown();
        PopulateMonthDropdown();
        PopulateDayDropdown(currentYear, currentMonth);

        // The index lookup relies on the year options having just been built from this same list,
        // in the same order.
        yearDropdown.value = years.IndexOf(currentYear);
        monthDropdown.value = currentMonth - 1;
        dayDropdown.value = currentDay - 1;
    }

    public void PreloadFirstDayOfCurrentMonth()
    {
        PopulateYearDropdown();
        PopulateMonthDropdown();
        PopulateDayDropdown(currentYear, currentMonth);

        yearDropdown.value = years.IndexOf(currentYear);
        monthDropdown.value = currentMonth - 1;
        dayDropdown.value = 0;
    }

    private void PopulateYearDropdown()
    {
        yearDropdown.ClearOptions();
        var yearOptions = years.ConvertAll(y => y.ToString());
        yearDropdown.AddOptions(yearOptions);
    }

    private void PopulateMonthDropdown()
    {
        monthDropdown.ClearOptions();
        var monthOptions = new List<string>();
        for (int i = 1; i <= 12; i++)
        {
            monthOptions.Add(i.ToString("D2"));
        }
        monthDropdown.AddOptions(monthOptions);
    }

    private void PopulateDayDropdown(int selectedYear, int selectedMonth)
    {
        dayDropdown.ClearOptions();
        // The option count follows the month's length, so February 2024 yields 29 entries, "01"
        // through "29".
        int daysInMonth = DateTime.DaysInMonth(selectedYear, selectedMonth);
        var dayOptions = new List<string>();
        for (int i = 1; i <= daysInMonth; i++)
        {
            dayOptions.Add(i.ToString("D2"));
        }
        dayDropdown.AddOptions(dayOptions);
    }

    public DateTime GetSelectedDate()
    {
        // Indexes map back the same way the preload methods set them, so index 0 in each dropdown
        // gives 1 January of the first listed year.
        int year = years[yearDropdown.value];
        int month = monthDropdown.value + 1;
        int day = dayDropdown.value + 1;

        return new DateTime(year, month, day);
    }

    public void OnMonthOrYearChanged()
    {
        int selectedYear = years[yearDropdown.value];
        int selectedMonth = monthDropdown.value + 1;
        PopulateDayDropdown(selectedYear, selectedMonth);

        // With the 31st selected (index 30) and April chosen, only 30 options exist, so the index
        // is clamped to 29, which is the 30th.
        if (dayDropdown.value >= dayDropdown.options.Count)
        {
            dayDropdown.value = dayDropdown.options.Count - 1;
        }
    }

    public int GetSelectedYear()
    {
        return years[yearDropdown.value];
    }

    public int GetSelectedMonth()
    {
        return monthDropdown.value + 1; // Suma 1 porque el mes en DateTime empieza desde 1, no desde 0
    }

    // Método para establecer los dropdowns a una fecha específica
    public void SetDate(DateTime date)
    {
        int year = date.Year;
        int month = date.Month;
        int day = date.Day;

        // A year outside the list returns early and leaves all three dropdowns unchanged.
        if (years.Contains(year))
        {
            yearDropdown.value = years.IndexOf(year); // Seleccionar el año en el dropdown
        }
        else
        {
            Debug.LogWarning($"Year {year} is not in the list of years.");
            return; // Si el año no está en la lista, no se continúa
        }

        monthDropdown.value = month - 1; // El mes en TMP_Dropdown empieza desde 0, por eso se resta 1

        // Days are rebuilt after the month is set and before the day index is assigned, so that
        // index refers to the new month's options.
        PopulateDayDropdown(year, month); // Cargar días según el mes seleccionado

        dayDropdown.value = day - 1; // El día en TMP_Dropdown también empieza desde 0, por eso se resta 1
    }

    /// <summary>
    /// Only interaction is toggled; the selected values stay as they are.
    /// </summary>
    public void SetDatePickerEnabled(bool isEnabled)
    {
        // Enable or Disable the dropdowns based on the passed parameter
        dayDropdown.interactable = isEnabled;
        monthDropdown.interactable = isEnabled;
        yearDropdown.interactable = isEnabled;
    }
}
