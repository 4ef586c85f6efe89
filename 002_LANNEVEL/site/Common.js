// Shared client script of the admin pages.
function ShowHideIPAddress(checkBox) {
    var cells = document.getElementsByClassName("IPAddress");
    for (var i = 0; i < cells.length; i++)
        cells[i].style.display = checkBox.checked ? "" : "none";
}
