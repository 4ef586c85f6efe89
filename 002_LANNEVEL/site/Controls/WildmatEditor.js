// Shows or hides the newsgroup tree; a ticked node adds its name to the wildmat, an unticked one
// takes it out; in single-group mode a click picks the group.
function wildmat_ShowHideTree(text, container, iframe, img, tree, uniqueId) {
    var div = document.getElementById(container);
    div.style.display = div.style.display == "none" ? "" : "none";
}
function wildmat_TextBox(treeId) {
    return document.getElementById(treeId.replace(/heirarchyWebTree$/, "wildmatTextBox"));
}
function wildmat_heirarchyWebTree_NodeChecked(treeId, nodeId) {
    var node = document.getElementById(nodeId);
    var text = wildmat_TextBox(treeId);
    var path = node.getAttribute("data-path");
    var parts = text.value == "" ? [] : text.value.split(",");
    var index = parts.indexOf(path);
    if (node.getElementsByTagName("input")[0].checked) { if (index < 0) parts.push(path); }
    else if (index >= 0) parts.splice(index, 1);
    text.value = parts.join(",");
}
function wildmat_heirarchyWebTree_NodeClick(treeId, nodeId) {
    wildmat_TextBox(treeId).value = document.getElementById(nodeId).getAttribute("data-path");
}
