// Shows or hides the folder tree; a click on a folder puts its path in the text box.
function dirbrowse_ShowHideTree(text, container, iframe, img, tree) {
    var div = document.getElementById(container);
    div.style.display = div.style.display == "none" ? "" : "none";
}
function dirbrowse_NodeClick(treeId, nodeId) {
    document.getElementById(treeId.replace(/heirarchyWebTree$/, "pathTextBox")).value = document.getElementById(nodeId).getAttribute("data-path");
}
